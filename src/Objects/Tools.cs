/*
 * Static helpers that gather font file paths from a directory tree, run a shell command and split
 * its output into entries, and read embedded resources from an assembly as bytes, text or a
 * stream. Overloads without an assembly read from the assembly that contains Tools.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GraphicsManager{
    public class Tools
    {
        /// <summary>
        /// Appends every .otf or .ttf file under folder, recursing into all subfolders; the suffix
        /// check is case-sensitive.
        /// </summary>
        public static void AddFontsToList(ref List<string> List,string folder){
            DirectoryInfo d = new DirectoryInfo (folder);
            FileInfo[] Files = d.GetFiles();
            foreach(FileInfo file in Files){
                if(file.FullName.EndsWith(".otf") || file.FullName.EndsWith(".ttf")){
                    List.Add(file.FullName);
                }
            }
            var dir = d.GetDirectories();
            foreach(DirectoryInfo file in dir){
                AddFontsToList(ref List,file.FullName);
            }
        }
        /// <summary>
        /// Runs Command through bash -c, placed inside double quotes as given, and returns its
        /// output split on newlines minus the last piece, the empty string after the final newline;
        /// empty output yields an empty array.
        /// </summary>
        public static string[] GetFamilyList(string Command){		
		var processInfo = new ProcessStartInfo(){FileName = "/bin/bash",Arguments = $"-c \"{Command}\"", RedirectStandardOutput = true,};
		Process proc;
			if ((proc = Process.Start(processInfo)) != null)
			{
                using var _ = proc;
                var ResultString = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
				var t = ResultString.Split(Environment.NewLine).ToList();
				t.RemoveAt(t.Count - 1);
                return t.ToArray();
			}
            return new string[]{""};
		}
        public static string[] GetFontList(string Command){		
		var processInfo = new ProcessStartInfo(){FileName = "/bin/bash",Arguments = $"-c \"{Command}\"", RedirectStandardOutput = true,};
		Process proc;
			if ((proc = Process.Start(processInfo)) != null)
			{
                using var _ = proc;
                var ResultString = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
				// Same as GetFamilyList except entries are separated by a colon, a space and a
				// newline.
				var t = ResultString.Split(": " + Environment.NewLine).ToList();
				t.RemoveAt(t.Count - 1);
                return t.ToArray();
			}
            return new string[]{""};
		}
        /// <summary>
        /// Copies the whole manifest resource into memory and returns it; the resource name must
        /// exist in that assembly.
        /// </summary>
        public static byte[] GetResourceBytes(Assembly Assembly,string Resource){
            var asms = Assembly.GetManifestResourceStream(Resource);
            var ms = new MemoryStream();
            asms.CopyTo(ms);
            asms.Dispose();
            var b = ms.ToArray();
            ms.Dispose();
            return b;
        }
        public static Stream GetResourceStream(Assembly Assembly,string Resource){
            return Assembly.GetManifestResourceStream(Resource);
        }
        public static string GetResourceString(Assembly Assembly,string Resource){
            
            var asms = Assembly.GetManifestResourceStream(Resource);
            var sr = new StreamReader(asms);
            var b = sr.ReadToEnd();
            sr.Dispose();
            asms.Dispose();
            return b;
        }
        public static Stream GetResourceStream(string Resource){
            return GetResourceStream(typeof(Tools).Assembly,Resource);
        }
        public static byte[] GetResourceBytes(string Resource){
            return GetResourceBytes(typeof(Tools).Assembly,Resource);
        }
        public static string GetResourceString(string Resource){
            return GetResourceString(typeof(Tools).Assembly,Resource);
        }

    }
}
