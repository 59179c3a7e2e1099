/*
 * Recomputes a checksum in the file given on the command line: it zeroes the four bytes at offset
 * 0x100, adds up every byte of the file, and writes the 32-bit sum back at that offset.
 */
using System;
using System.IO;

namespace FilePatcher
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("");
            Console.WriteLine("FilePatcher 1.0 (c) SELVILIN 2010");
            // Exactly two arguments are required: the switch, which is compared
            // case-insensitively, then the file path.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: FilePatcher.exe -acern311checksum <filename.dio>");
            }
            else if (args[0].ToLower() == "-acern311checksum")
            {
                FileInfo f = new FileInfo(args[1]);
                if (f.Exists)
                {
                    FileStream s = File.Open(args[1], FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    s.Seek(0x100, SeekOrigin.Begin);
                    byte[] cksm = new byte[4];
                    cksm[0] = cksm[1] = cksm[2] = cksm[3] = 0;
                    // Zeroing the placeholder keeps any old checksum out of the sum, so patching
                    // again gives the same result.
                    s.Write(cksm, 0, 4);
                    s.Seek(0, SeekOrigin.Begin);
                    int CHUNKSIZE = 0x100000;
                    byte[] buffer = new byte[CHUNKSIZE];
                    int numread;
                    int checksum = 0;
                    int i;
                    while ((numread = s.Read(buffer, 0, CHUNKSIZE)) > 0)
                    {
                        for (i = 0; i < numread; i++)
                        {
                            // Bytes are added as unsigned values in 1 MiB chunks, and overflow
                            // wraps in the default unchecked context.
                            checksum += buffer[i];
                        }
                    }
                    // The sum is stored little-endian, so a sum of 0x1234 becomes the bytes 34 12
                    // 00 00.
                    for (i = 0; i < 4; i++)
                    {
                        cksm[i] = (byte)(checksum & 0xff);
                        checksum >>= 8;
                    }
                    s.Seek(0x100, SeekOrigin.Begin);
                    s.Write(cksm, 0, 4);
                    s.Close();
                    Console.WriteLine("done.");
                }
                else
                {
                    Console.WriteLine(args[1] + " file not found...");
                }
            }
            else
            {
                Console.WriteLine("Usage: FilePatcher.exe -acern311checksum <filename.dio>");
            }
            Console.WriteLine("");
        }
    }
}
