/*
 * Tests FilePatcher end to end by calling its entry point with Console.Out captured, then checks
 * the four bytes at 0x100 against a checksum computed here. Patch writes a temp file, runs the
 * program on it, reads it back and deletes it.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace FilePatcher.Tests
{
    public class ProgramTests
    {
        const string Usage = "Usage: FilePatcher.exe -acern311checksum <filename.dio>";

        static string Run(params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter saved = Console.Out;
            // Console.Out is restored in finally, so a throwing entry point cannot leave later
            // tests writing into this buffer.
            Console.SetOut(output);
            try
            {
                // The whole args array is passed as one object, matching a Main that takes
                // string[].
                Assembly.Load("FilePatcher").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(saved);
            }
            return output.ToString();
        }

        static string TempPath()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dio");
        }

        // The expected checksum: every byte summed with the field at 0x100 read as zero.
        static byte[] Expected(byte[] data)
        {
            uint sum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                // Skipping 0x100 to 0x103 keeps the stored field out of its own sum. The uint
                // wraps modulo 2^32.
                sum += (i >= 0x100 && i < 0x104) ? 0u : data[i];
            }
            // The bytes come out in the machine's byte order.
            return BitConverter.GetBytes(sum);
        }

        // Patches a temp file holding data and returns the file's bytes afterwards.
        static byte[] Patch(string option, byte[] data)
        {
            string path = TempPath();
            File.WriteAllBytes(path, data);
            Assert.Contains("done.", Run(option, path));
            byte[] patched = File.ReadAllBytes(path);
            File.Delete(path);
            return patched;
        }

        [Fact]
        public void LargeFileGetsSumOfAllChunksOverStaleField()
        {
            // The 0xff fill leaves stale nonzero bytes in the field. The extra 123 bytes keep the
            // length off a round size.
            byte[] data = new byte[0x1100000 + 123];
            data.AsSpan().Fill(0xff);

            byte[] patched = Patch("-acern311checksum", data);
            Assert.Equal(data.Length, patched.Length);
            Assert.Equal(Expected(data), patched[0x100..0x104]);
        }

        [Fact]
        public void ShortFileIsExtendedToHoldChecksum()
        {
            byte[] data = { 1, 2, 3, 250 };

            // The uppercase option checks that the option is matched without regard to case.
            byte[] patched = Patch("-ACERN311CHECKSUM", data);
            // A four-byte input must grow to 0x104 so the field fits.
            Assert.Equal(0x104, patched.Length);
            Assert.Equal(Expected(data), patched[0x100..0x104]);
        }

        [Fact]
        public void MissingFileIsReportedAndNotCreated()
        {
            string path = TempPath();

            Assert.Contains(path + " file not found...", Run("-acern311checksum", path));
            // A missing file must be reported and not created.
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void WrongArgumentsPrintUsage()
        {
            Assert.Contains(Usage, Run("-acern311checksum"));
            Assert.Contains(Usage, Run("-other", TempPath()));
        }
    }
}
