/*
 * End-to-end tests that build a fresh temporary folder holding the built File_Join program, three
 * random part files, movie.lst and Log.txt, then run the program as a separate dotnet process and
 * check its console output and the files left behind. Setup must run before Run, because it
 * creates the folder and copies the binaries that Run starts. Each test instance gets its own
 * random folder, which the tests do not delete.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace File_Join.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Part lengths: 300 + 25000 + 7 = 25307 bytes make up the expected joined file, and the
        /// count of three is written into movie.lst.
        /// </summary>
        private static readonly int[] Sizes = { 300, 25000, 7 };
        private static readonly string[] Inputs = { "movie.1", "movie.2", "movie.3", "movie.lst", "Log.txt" };
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        private byte[] Setup(string password)
        {
            Directory.CreateDirectory(this.dir);
            foreach (string built in new[] { "File_Join.dll", "File_Join.runtimeconfig.json" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, built), Path.Combine(this.dir, built));
            }
            // A fixed seed makes the part contents the same on every run.
            Random random = new Random(1);
            byte[] whole = new byte[0];
            for (int i = 0; i < Sizes.Length; i++)
            {
                byte[] part = new byte[Sizes[i]];
                random.NextBytes(part);
                File.WriteAllBytes(Path.Combine(this.dir, "movie." + (i + 1)), part);
                whole = whole.Concat(part).ToArray();
            }
            File.WriteAllLines(Path.Combine(this.dir, "movie.lst"), new[] { "movie", Sizes.Length.ToString() });
            // Log.txt holds the list file name and then, optionally, the password, each as Base64
            // of UTF-16 bytes on its own line.
            string log = Convert.ToBase64String(Encoding.Unicode.GetBytes("movie.lst"));
            if (password != null) log += "\n" + Convert.ToBase64String(Encoding.Unicode.GetBytes(password));
            File.WriteAllText(Path.Combine(this.dir, "Log.txt"), log);
            return whole;
        }

        private string Run(string input)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "File_Join.dll")
            {
                WorkingDirectory = this.dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                // Closing stdin before reading output lets the program see end of input instead of
                // waiting for more.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void JoinsThePartsAndRemovesTheInputs()
        {
            byte[] whole = this.Setup(null);

            Assert.Contains("Join Succeeded!", this.Run(""));
            Assert.Equal(whole, File.ReadAllBytes(Path.Combine(this.dir, "movie")));
            Assert.All(Inputs, name => Assert.False(File.Exists(Path.Combine(this.dir, name)), name));
        }

        [Fact]
        public void WrongPasswordLeavesEveryFileAndRightOneJoins()
        {
            byte[] whole = this.Setup("secret");

            // The wrong password is followed by an empty line, so the program gets two lines of
            // input before stdin closes.
            Assert.Contains("Authentication Failed", this.Run("wrong\n\n"));
            Assert.False(File.Exists(Path.Combine(this.dir, "movie")));
            Assert.All(Inputs, name => Assert.True(File.Exists(Path.Combine(this.dir, name)), name));

            // The same folder is reused, so this run shows that the failed attempt left the inputs
            // usable.
            Assert.Contains("Join Succeeded!", this.Run("secret\n"));
            Assert.Equal(whole, File.ReadAllBytes(Path.Combine(this.dir, "movie")));
        }
    }
}
