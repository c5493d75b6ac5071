/*
 * Rebuilds one file from numbered part files, then deletes the parts and its control files. Main
 * reads Log.txt beside the executable. Its first line, decoded by Dcrypt, names a list file, and
 * an optional second line holds an encoded password the user must type. OnJoin loads that list
 * file, whose first line is the output name and second line the part count, and takes the output
 * folder from the list file's directory. Join copies parts name.1, name.2, and so on into the
 * output in fixed-size blocks. The Part, ipart and Pause fields hold its position between the
 * loops.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace File_Join
{
    class Program
    {

        private long FileSize = 0;
        private int Part = 1;
        /// <summary>
        /// ipart is the 1-based block index within the current part, and inrofp is that part's
        /// block count.
        /// </summary>
        private int ipart = 1;
        private int inrofp = 0;
        private string InputFileName = "";
        private string OutputFileName = "";
        private long PieceSize;
        private int NrOfParts;
        private bool Pause = false;
        private byte[] buffer = new byte[1];
        private bool closesr;
        private bool closesw;
        private string InFileNamePath = "";
        private string OutFileNamePath = "";
        private string[] ToJoin;
        private StreamWriter sw;
        private StreamReader sr;
        private int blen;
        /// <summary>
        /// blen is the current block length, shortened for a final partial block, and tlen is the
        /// full length it is restored to.
        /// </summary>
        private int tlen;

        private string txtpath = "";
        
        static void Main(string[] args)
        {
            Program Program = new Program();
            Console.WriteLine("File Joinig Started...");
             string loc = Program.GetLocation();
            //check log/auth
            Program.txtpath = loc + Path.DirectorySeparatorChar + "Log.txt";
            StreamReader read = new StreamReader(Program.txtpath);
            string[] con = File.ReadAllLines(Program.txtpath);
            read.Close();
            // con[0] must exist, so an empty Log.txt throws here.
            string file = loc + Path.DirectorySeparatorChar + Program.Dcrypt(con[0].Trim());
          
            // The password prompt runs only when there are exactly two lines and the second is not
            // empty. Any other line count skips it.
            if (con.Length == 2)
            {
                if (!string.IsNullOrEmpty(con[1]))
                {

                    Console.WriteLine("Please Type Password and Prees Enter key on keybord.");
                    string pass = Console.ReadLine();
                    // A mismatch ends the run before anything is joined or deleted.
                    if (pass != Program.Dcrypt(con[1].Trim()))
                    {
                        Console.WriteLine("Authentication Failed Try Again..");
                        Console.WriteLine("Press Any Key To Continue....");
                        Console.ReadLine();
                        return;
                    }
                }
            }
            else
            {
                Console.WriteLine("Authentication Successful, joining in progress....");
            }


            Program.OnJoin(file);
            // blen must be set before Join, because GetNrOfP divides by it and its default of 0
            // would fail.
            Program.blen = 10240;
            Program.Join();
            Console.WriteLine("Join Succeeded!...");
        }

        private string GetLocation()
        {
            string ExActPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string ActPath;
            ActPath = ExActPath.Substring(0, ExActPath.LastIndexOf(Path.DirectorySeparatorChar));
            return ActPath;
        }

     

       
        private void OnJoin(string filename)
        {
            InFileNamePath = filename;
            ToJoin = LoadFile(InFileNamePath);
            OutFileNamePath = GetPath(filename);
        }

        private string GetPath(string Path)
        {
            string Res;
            Res = Path.Substring(0, Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
            // A drive root stays usable: "C:\x.lst" gives "C:", which becomes "C:\".
            if (Res.Length < 3) Res += System.IO.Path.DirectorySeparatorChar;
            return Res;
        }

        private string GetExt(string Path)
        {
            return Path.Substring(Path.LastIndexOf("."));
        }

        private string GetNameExt(string Path)
        {
            string Res;
            Res = Path.Substring(Path.LastIndexOf("\\"));
            return Res.Replace("\\", "");
        }

        private string GetName(string Path)
        {
            string Res = GetNameExt(Path);
            Res = Res.Substring(0, Res.LastIndexOf("."));
            return Res;
        }


        private void FileSave(string Path, string[] Data)
        {
            StreamWriter Mystream = new StreamWriter(Path, false, Encoding.UTF8);
            for (int i = 0; i < Data.Length; i++) Mystream.WriteLine(Data[i]);
            Mystream.Close();
        }

        private string[] LoadFile(string Path)
        {
            return System.IO.File.ReadAllLines(Path);
        }

        private void Join()
        {

            Stopwatch sw_ = new Stopwatch();
            sw_.Start();
            string outFolder = OutFileNamePath;
            if (outFolder.Substring(outFolder.Length - 1) != Path.DirectorySeparatorChar.ToString()) outFolder += Path.DirectorySeparatorChar;
            // Setup runs only for a fresh run, not when resuming from a saved Part or ipart.
            if (Part == 1 & ipart == 1 & !Pause)
            {
                tlen = 10240;
                InputFileName = GetPath(InFileNamePath) + Path.DirectorySeparatorChar;
                this.sw = new StreamWriter(outFolder + ToJoin[0]);
                this.closesw = true;
                // The list file's second line must parse as an integer, or Convert throws.
                this.NrOfParts = Convert.ToInt32(ToJoin[1]);
            }


            while (Part <= this.NrOfParts)
            {
                if (!Pause)
                {
                    if (ipart == 1)
                    {
                        // Parts are opened from the list file's directory as name.N, with N
                        // counting up from 1.
                        this.sr = new StreamReader(InputFileName + ToJoin[0] + "." + Part.ToString());
                        this.closesr = true;
                        this.PieceSize = sr.BaseStream.Length;
                        // A 25000-byte part with blen 10240 gives 3 blocks.
                        inrofp = GetNrOfP(this.PieceSize, this.blen);
                    }

                    while (ipart <= inrofp)
                    {
                        if (!Pause)
                        {
                            // For that part's third block, 3*10240=30720 exceeds 25000, so blen
                            // becomes 25000-20480=4520.
                            if (ipart * blen > PieceSize) blen = Convert.ToInt32(this.PieceSize - (ipart - 1) * blen);
                            if (buffer.Length != blen) buffer = new byte[blen];
                            // Raw bytes go through BaseStream, so no text decoding touches the
                            // data.
                            this.sr.BaseStream.Read(buffer, 0, this.blen);

                            this.sw.BaseStream.Write(buffer, 0, this.blen);
                            // The full block length is restored so the next block or part starts
                            // at 10240 again.
                            this.blen = tlen;
                            ipart++;
                        }
                        else break;
                    }

                    if (!Pause)
                    {
                        // Resetting ipart makes the next pass open the next part's reader.
                        ipart = 1;
                        this.sr.Close();
                        this.closesr = false;
                        this.Part++;
                    }
                }
                else break;
            }

            if (!Pause)
            {
                this.sw.Close();
                sw_.Stop();
                this.closesw = false;

                // After the output is closed, every part, the list file and Log.txt are deleted,
                // so a rerun needs fresh inputs.
                for (int i = 1; i <= this.NrOfParts; i++)
                {

                    File.Delete(InputFileName + ToJoin[0] + "." + i.ToString());
                }
                File.Delete(InFileNamePath);
                File.Delete(txtpath);
                Pause = false;
                Part = 1;
                ipart = 1;

            }

        }


        /// <summary>
        /// Ceiling division: 25000/10240 gives 2, and the nonzero remainder raises it to 3, while
        /// 20480 gives exactly 2.
        /// </summary>
        private int GetNrOfP(long size, long piecesize)
        {
            double Res;
            Res = size / piecesize;
            if (size % piecesize != 0) Res += 1;
            return (int)Res;
        }

        /// <summary>
        /// Base64-decodes the text and reads the bytes as UTF-16 little-endian. Invalid Base64
        /// throws FormatException.
        /// </summary>
        public string Dcrypt(string ChiferText)
        {
            byte[] encodedDataAsBytes = Convert.FromBase64String(ChiferText);
            return Encoding.Unicode.GetString(encodedDataAsBytes);

        }

    }
}
