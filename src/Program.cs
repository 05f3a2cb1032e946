/*
 * Converts every file in the fileBank folder into two PNG copies: a greyscale image made from its
 * green channel, saved to checkedBank, and a flat image of the mean colour, saved to meanColors.
 * Main creates the output folders, walks the files with an in-place console progress display, and
 * calls ReadFile for each one. The colour totals and pixel count are static fields shared by every
 * ReadFile call, so each mean covers all pixels read so far. After the loop, the last means are
 * written to CalibratedColorInfo.txt.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace GreenCalibrator
{
    class Program
    {
        /// <summary>
        /// Running sums across every file processed; Main zeroes them once, before the loop.
        /// </summary>
        static long totalRed;
        static long totalGreen;
        static long totalBlue;
        static long pixelCount;

        /// <summary>
        /// Integer means derived from the running totals; the values left after the last image are
        /// what Main saves.
        /// </summary>
        static long aveRed;
        static long aveGreen;
        static long aveBlue;

        /// <summary>
        /// fileName is the remainder of a full path after the fileBank prefix, so it starts with
        /// the separator and is appended directly to each bank folder path.
        /// </summary>
        static void ReadFile(string fileName)
        {
            string currentCD = Directory.GetCurrentDirectory();
            string fileBankPath = $"{currentCD}/fileBank";
            string checkedBankPath = $"{currentCD}/checkedBank";
            string meanColorsPath = $"{currentCD}/meanColors";

            // A missing file only prints a message and throws nothing, so Main still reports the
            // conversion as done.
            if (File.Exists(fileBankPath + fileName))
            {
                using (Bitmap imgInput = new Bitmap(fileBankPath + fileName))
                using (Bitmap imgOutput = new Bitmap(imgInput.Width, imgInput.Height))
                {
                    int W = imgInput.Width;
                    int H = imgInput.Height;

                    for (int x = 0; x < W; x++)
                    {
                        for (int y = 0; y < H; y++)
                        {
                            pixelCount++;
                            Color inputPixel = imgInput.GetPixel(x, y);
                            // The green value is copied into all three channels, giving a grey
                            // that shows green intensity only.
                            Color greyPixel = Color.FromArgb(inputPixel.G, inputPixel.G, inputPixel.G);

                            imgOutput.SetPixel(x, y, greyPixel);

                            totalRed += inputPixel.R;
                            totalGreen += inputPixel.G;
                            totalBlue += inputPixel.B;
                        }
                    }

                    // The grey image must be saved here, before the second loop overwrites the
                    // same bitmap.
                    imgOutput.Save(checkedBankPath + fileName, ImageFormat.Png);
                
                    // Integer division truncates; for example, totalRed 1000 over pixelCount 3
                    // gives 333.
                    aveRed = totalRed / pixelCount;
                    aveGreen = totalGreen / pixelCount;
                    aveBlue = totalBlue / pixelCount;

                    // Each mean of 0–255 channel values stays within 0–255, so FromArgb accepts
                    // it.
                    Color fillColor = Color.FromArgb((int)aveRed, (int)aveGreen, (int)aveBlue);

                    for (int x = 0; x < W; x++)
                    {
                        for (int y = 0; y < H; y++)
                        {
                            imgOutput.SetPixel(x, y, fillColor);
                        }
                    }
                    imgOutput.Save(meanColorsPath + fileName, ImageFormat.Png);
                }
            }
            else
            {
                Console.WriteLine("File not found.");
            }
        }

        static void Main(string[] args)
        {
            totalRed = 0;
            totalGreen = 0;
            totalBlue = 0;
            pixelCount = 0;

            string currentCD = Directory.GetCurrentDirectory();
            // Only the output folders are created; a missing fileBank is handled below.
            if (!Directory.Exists(currentCD + "/checkedBank"))
            {
                Directory.CreateDirectory(currentCD + "/checkedBank");
            }
            if (!Directory.Exists(currentCD + "/meanColors"))
            {
                Directory.CreateDirectory(currentCD + "/meanColors");
            }

            string[] filePaths = new string[0];
            try
            {
                // If listing fails, the program exits after a keypress and writes no colour file.
                filePaths = Directory.GetFiles(currentCD + "/fileBank");
            }
            catch (Exception)
            {
                Console.WriteLine("The directory\n{0}\ndoes not exist.\n", currentCD + "\\fileBank");
                Console.WriteLine("Please make sure that the said directory is at the same location as the executable.");
                Console.WriteLine("\nPress any key to exit.");
                Console.ReadKey();
                return;
            }

            int counter = 0;
            // Before the loop counter is 0, so the first line shows "00.00".
            float progressPercent = (float)(100 * counter) / filePaths.Length;
            Console.WriteLine("Reading at \"{0}\"\n", currentCD + "\\fileBank");
            Console.WriteLine("Progress at {0}%", string.Format("{0:00.00}",progressPercent));
            foreach (string item in filePaths)
            {
                counter++;
                progressPercent = (float)(100 * counter) / filePaths.Length;
                // Moves back up two lines to overwrite the previous status and progress lines.
                Console.SetCursorPosition(0, Console.CursorTop - 2);
                Console.Write(new string(' ', Console.WindowWidth));
                Console.SetCursorPosition(0, Console.CursorTop - 1);
                // Removes the fileBank folder prefix from the full path that GetFiles returns.
                string onlyFileName = item.Remove(0, (currentCD + "/fileBank").Length);
                Console.WriteLine("Currently at \"{0}\"", onlyFileName);
                try
                {
                    ReadFile(onlyFileName);
                    // Column 14 plus the name length sits just after the name in the "Currently
                    // at" line.
                    Console.SetCursorPosition(onlyFileName.Length + 14, Console.CursorTop - 1);
                    Console.WriteLine("-Conversion done.");
                }
                catch (Exception)
                {
                    Console.SetCursorPosition(onlyFileName.Length + 14, Console.CursorTop - 1);
                    Console.WriteLine("-File is not an image.");
                }
                Console.Write(new string(' ', Console.WindowWidth));
                Console.SetCursorPosition(0, Console.CursorTop - 1);
                Console.WriteLine("Progress at {0}%", string.Format("{0:00.00}", progressPercent));
            }

            // Comma-separated integer means, for example "120,200,90".
            string saveToFile = $"{aveRed},{aveGreen},{aveBlue}";
            File.WriteAllText(currentCD + "/CalibratedColorInfo.txt", saveToFile);
        }
    }
}
