/*
 * These tests run the built GreenCalibrator.exe under mono as a separate process and check the
 * files it leaves behind. Each test draws solid-colour PNGs into a fileBank folder, calls Run with
 * the text to send on standard input, and then inspects checkedBank, meanColors,
 * CalibratedColorInfo.txt and the console output. xUnit creates a new instance for each test, so
 * every test gets its own temporary folder, made in the constructor and deleted in Dispose.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace GreenCalibrator.Tests
{
    // Each test starts the built GreenCalibrator.exe under mono in a fresh folder, as a user does.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each test instance its own folder, so tests cannot see each
        /// other's output files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "greencalibrator-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so fileBank and every folder or file the program wrote are
            // removed too.
            Directory.Delete(folder, true);
        }

        string Run(string input)
        {
            // The executable is expected to sit beside the test assembly.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GreenCalibrator.exe");
            // The path is wrapped in quotes so that spaces in it stay one argument to mono.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                // Closing standard input marks the end of the input, so the program sees no
                // further keys.
                process.StandardInput.Close();
                // Output is read to the end before waiting for exit, so a full output pipe cannot
                // block both processes.
                string output = process.StandardOutput.ReadToEnd();
                // Waiting is capped at 60 seconds, and the captured output becomes the failure
                // message.
                Assert.True(process.WaitForExit(60000), output);
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        void DrawImage(string name, int width, int height, Color color)
        {
            // fileBank is only created here, so a test that draws nothing leaves it missing.
            Directory.CreateDirectory(Path.Combine(folder, "fileBank"));
            using (var image = new Bitmap(width, height))
            {
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        image.SetPixel(x, y, color);
                image.Save(Path.Combine(folder, "fileBank", name), ImageFormat.Png);
            }
        }

        // Every pixel of the image at the given path, which must be width by height.
        static void AssertFilled(string path, int width, int height, int red, int green, int blue)
        {
            using (var image = new Bitmap(path))
            {
                Assert.Equal(width, image.Width);
                Assert.Equal(height, image.Height);
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                    {
                        Color pixel = image.GetPixel(x, y);
                        // Only red, green and blue are compared; alpha is ignored.
                        Assert.Equal(new[] { red, green, blue }, new int[] { pixel.R, pixel.G, pixel.B });
                    }
            }
        }

        string Read(string name)
        {
            return File.ReadAllText(Path.Combine(folder, name));
        }

        [Fact]
        public void CalibratesEveryImageWithGreyCopiesAndRunningMeans()
        {
            DrawImage("red.png", 2, 2, Color.FromArgb(200, 40, 10));
            DrawImage("teal.png", 4, 1, Color.FromArgb(100, 120, 30));

            string output = Run("");

            // Each grey copy uses the source image's green value in all three channels, for
            // example (200,40,10) becomes 40,40,40.
            AssertFilled(Path.Combine(folder, "checkedBank", "red.png"), 2, 2, 40, 40, 40);
            AssertFilled(Path.Combine(folder, "checkedBank", "teal.png"), 4, 1, 120, 120, 120);
            // The mean image of the file read last holds the mean over both images.
            bool redLast = output.IndexOf("Currently at \"/red.png\"") > output.IndexOf("Currently at \"/teal.png\"");
            if (redLast)
                AssertFilled(Path.Combine(folder, "meanColors", "red.png"), 2, 2, 150, 80, 20);
            else
                AssertFilled(Path.Combine(folder, "meanColors", "teal.png"), 4, 1, 150, 80, 20);
            Assert.Equal("150,80,20", Read("CalibratedColorInfo.txt"));
            Assert.Contains("Progress at 100.00%", output);
        }

        [Fact]
        public void ReportsAndSkipsAFileThatIsNotAnImage()
        {
            DrawImage("red.png", 2, 2, Color.FromArgb(200, 40, 10));
            File.WriteAllText(Path.Combine(folder, "fileBank", "notes.txt"), "not an image");

            string output = Run("");

            // Carriage returns are removed so the check also matches Windows line endings.
            Assert.Contains("Currently at \"/notes.txt\"\n-File is not an image.", output.Replace("\r", ""));
            Assert.False(File.Exists(Path.Combine(folder, "checkedBank", "notes.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "meanColors", "notes.txt")));
            // The skipped text file leaves the mean equal to red.png's colour alone.
            Assert.Equal("200,40,10", Read("CalibratedColorInfo.txt"));
        }

        [Fact]
        public void ExplainsAMissingFileBankAndWaitsForAKey()
        {
            // The "q" is the key the program waits for before it exits.
            string output = Run("q");

            Assert.Contains("does not exist.", output);
            Assert.Contains("Press any key to exit.", output);
            Assert.False(File.Exists(Path.Combine(folder, "CalibratedColorInfo.txt")));
        }
    }
}
