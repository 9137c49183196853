// Stand-in for Shell32, the Windows shell's COM library, which these machines lack:
// only the members that Aca calls. A shortcut is read from its .lnk file, in the
// Shell Link binary format (MS-SHLLINK).
using System;
using System.IO;
using System.Text;

namespace Shell32 {
	public interface Shell {
		Folder NameSpace(object vDir);
	}
	public class ShellClass : Shell {
		public Folder NameSpace(object vDir) {
			return new Folder(vDir.ToString());
		}
	}
	public class Folder {
		private string dir;
		public Folder(string dir) {
			this.dir=dir;
		}
		public FolderItem ParseName(string name) {
			return new FolderItem(System.IO.Path.Combine(dir, name));
		}
	}
	public class FolderItem {
		private string pth;
		public FolderItem(string pth) {
			this.pth=pth;
		}
		public bool IsLink {
			get { return File.Exists(pth) && System.IO.Path.GetExtension(pth).ToLower()==".lnk"; }
		}
		public bool IsFolder {
			get { return Directory.Exists(pth); }
		}
		public object GetLink {
			get { return new ShellLinkObject(pth); }
		}
	}
	public class ShellLinkObject {
		public string Path="";
		public string Arguments="";
		public string WorkingDirectory="";
		public ShellLinkObject(string lnk) {
			byte[] b=File.ReadAllBytes(lnk);
			int flg=BitConverter.ToInt32(b, 20);
			int p=BitConverter.ToInt32(b, 0);
			if((flg & 0x1)!=0){
				p=p+2+BitConverter.ToUInt16(b, p);
			}
			if((flg & 0x2)!=0){
				Path=str(b, p+BitConverter.ToInt32(b, p+16))+str(b, p+BitConverter.ToInt32(b, p+24));
				p=p+BitConverter.ToInt32(b, p);
			}
			// Name, relative path, working directory, arguments and icon location, each by its flag.
			string[] sd=new string[5];
			for(int i=0; i<5; i++){
				if((flg & (0x4<<i))!=0){
					int n=BitConverter.ToUInt16(b, p);
					p=p+2;
					if((flg & 0x80)!=0){
						sd[i]=Encoding.Unicode.GetString(b, p, n*2);
						n=n*2;
					}else{
						sd[i]=Encoding.Default.GetString(b, p, n);
					}
					p=p+n;
				}
			}
			WorkingDirectory=sd[2] ?? "";
			Arguments=sd[3] ?? "";
		}
		private static string str(byte[] b, int p) {
			int e=Array.IndexOf(b, (byte)0, p);
			return Encoding.Default.GetString(b, p, e-p);
		}
	}
}
