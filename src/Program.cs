/*
 * Plays bts.wav from the executable's folder, then runs Form1 with the command-line arguments.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Media;

namespace TORDEREL {
	static class Program {

		[STAThread]
		static void Main(string[] acl) {
		
			var sp = new System.Media.SoundPlayer();
			sp.SoundLocation = Path.GetDirectoryName(Application.ExecutablePath) + @"\bts.wav";
			// Load throws if the file is missing, which stops startup before the form appears.
			sp.Load();
			sp.Play();
			sp.Dispose();

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1(acl));
			
		}
	}
}
