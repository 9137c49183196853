/*
 * Shows the contents of one folder as icons in listView1 and acts on them. gta lists a folder,
 * loads its look from an ini file through an310, gar and sia, keeps a back/forward history in
 * listBox1, and points two FileSystemWatchers at the folder and its parent so that changes rebuild
 * the list. Opening an entry follows shortcut chains through the Shell32 COM objects (bn160, lab,
 * lcb) and ends in gta, a call on fm1, or a new process. Entry paths live in aav, indexed by list
 * view position, and acp holds the shown path. fm1, ahi, aci, agi and a parent for listView1 must
 * be set before the first gta.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.FileIO;
using System.Drawing.Imaging;


namespace TORDEREL {
	public class Aca {
		public Label label1;
		public Label label2;
		public ListView listView1;
		public ToolStripButton toolBarButton1;
		public ToolStripButton toolBarButton2;
		public ListBox listBox1;
		public ListBox listBox2;
		private System.IO.FileSystemWatcher fileSystemWatcher1;
		private System.IO.FileSystemWatcher fileSystemWatcher2;
		public Button button1;
		public TabControl tabControl1;
		public Button button3;
		private System.Windows.Forms.Timer timer2;
		public Color acl;
		public int aca;
		public int acb;
		/// <summary>
		/// Aspect choice read by gar: 1 to 4 pick fixed ratios and 5 takes the image's own. an310
		/// sets it to 1 only when no settings text is found.
		/// </summary>
		public sbyte asa;
		/// <summary>
		/// Icon size 1, 2 or 3 gives 24, 32 or 48 pixel icons in gta. Any other value leaves the
		/// ImageList at its default size.
		/// </summary>
		public sbyte ais;
		public sbyte aso;
		public sbyte dfs;
		/// <summary>
		/// Header that a folder's ini file must start with, compared ordinally, for an310 to apply
		/// its folder settings.
		/// </summary>
		private String ake= "[settings - B4s9I7a2E8]";
		private int bca;
		private int bcb;
		private string afl;
		public string aif="default.ini";
		public string bif="LANNEVEL Mini Desktop.ini";
		public string cif="startup.ini";
		private System.Diagnostics.Process abb=new System.Diagnostics.Process();
		private ImageList bil=new ImageList();
		private ImageList cil=new ImageList();
		/// <summary>
		/// Type-ahead buffer of upper-case letters, built by listView1_KeyDown and emptied by
		/// timer2.
		/// </summary>
		public string ksa="";
		public sbyte asw;
		public sbyte siw;
		public sbyte acs=0;
		public sbyte apc=0;
		public sbyte arw=1;
		public sbyte atw=0;
		/// <summary>
		/// 1 lets gta call fm1.pla. The watcher handlers set it to 0 for the length of their
		/// rebuild.
		/// </summary>
		public sbyte acw=1;
		public string ifa;
		public string aii;
		/// <summary>
		/// CR and LF. ina turns these into lfd, the line end that gks and gkv look for.
		/// </summary>
		private byte[] alf=new byte[]{13,10};
		/// <summary>
		/// Path shown now, after environment variables are expanded. gta compares against it to
		/// tell a move to another folder from a refresh.
		/// </summary>
		public String acp="";
		private Icon tic;
		public Form1 fm1;
		public Ccl ccl;
		public MenuItem ahi;
		public MenuItem aci;
		public MenuItem agi;
		/// <summary>
		/// Items of the four context menus: mna for an entry leading to a folder, mnb for one
		/// leading to a file, mnc for a missing target, and mnd for the empty area. bn150 hides
		/// items by index, so the order set in ina matters.
		/// </summary>
		private MenuItem[] mia=new MenuItem[5];
		private MenuItem[] mib=new MenuItem[5];
		private MenuItem[] mic=new MenuItem[5];
		private MenuItem[] mid=new MenuItem[5];
		private ContextMenu mna=new ContextMenu();
		private ContextMenu mnb=new ContextMenu();
		private ContextMenu mnc=new ContextMenu();
		private ContextMenu mnd=new ContextMenu();
		public Image aim;
		public int amx=320;
		public int amy=240;
		public string asp;
		public float asr;
		private sbyte acr=0;
		/// <summary>
		/// Set while Ctrl (akd) or Shift (bkd) is held down on the list view.
		/// </summary>
		private sbyte akd=0;
		private sbyte bkd=0;
		public string lfd;
		/// <summary>
		/// Full paths of the shown folder's entries, in listing order. List view item i stands for
		/// aav[i].
		/// </summary>
		public string[] aav;
		public sbyte sfw;
		private bool ahw=false;
		private bool abw=false;
		public int axp;
		public int ayp;
		public int asx;
		public int asy;
		public int ady;
		public int bdy;
		public int ssx;
		public int ssy;
		
		/// <summary>
		/// lcb uses its result: 0 opens a folder in this view, and any other value passes it to
		/// fm1.cn110.
		/// </summary>
		[DllImport("mdf.dll")] public static extern sbyte gka();
		/// <summary>
		/// Frees the HBITMAP made in sia.
		/// </summary>
		[DllImport("gdi32.dll")] private static extern bool DeleteObject(IntPtr hObject);
		
		public Aca() {
			ina();
		}

		/// <summary>
		/// Builds the menus, controls and watchers. lfd is set last, and gks and gkv need it before
		/// any settings are parsed.
		/// </summary>
		public void ina() {
			mia[0]=new MenuItem( "Open", new EventHandler(mac) );
			mna.MenuItems.Add( mia[0]);
			mia[1]=new MenuItem( "Open in a new tab", new EventHandler(mbc) );
			mna.MenuItems.Add( mia[1]);
			mia[2]=new MenuItem( "Open in a new window", new EventHandler(mcc) );
			mna.MenuItems.Add( mia[2]);
			mia[3]=new MenuItem( "Open with Windows Explorer", new EventHandler(mdc) );
			mna.MenuItems.Add( mia[3]);
			mia[4]=new MenuItem( "Properties", new EventHandler(oac) );
			mna.MenuItems.Add( mia[4]);
			mib[0]=new MenuItem( "Open", new EventHandler(nac) );
			mnb.MenuItems.Add( mib[0]);
			mib[1]=new MenuItem( "Properties", new EventHandler(oac) );
			mnb.MenuItems.Add( mib[1]);
			mic[0]=new MenuItem( "Broken shortcut-Edit", new EventHandler(oac) );
			mnc.MenuItems.Add( mic[0]);
			mid[0]=new MenuItem( "Reopen in a new tab", new EventHandler(pac) );
			mnd.MenuItems.Add( mid[0]);
			mid[1]=new MenuItem( "Reopen in a new window", new EventHandler(pbc) );
			mnd.MenuItems.Add( mid[1]);
			mid[2]=new MenuItem( "Open with Windows Explorer", new EventHandler(pcc) );
			mnd.MenuItems.Add( mid[2]);
			mid[3]=new MenuItem( "Properties", new EventHandler(obc) );
			mnd.MenuItems.Add( mid[3]);
			listView1=new ListVieA();
			listBox2=new ListBox();
			fileSystemWatcher1 = new System.IO.FileSystemWatcher();
			fileSystemWatcher2 = new System.IO.FileSystemWatcher();
			// Watcher events are handed to the list's thread, as they rebuild the list.
			fileSystemWatcher1.SynchronizingObject=listView1;
			fileSystemWatcher2.SynchronizingObject=listView1;
			listBox1=new ListBox();
			toolBarButton1=new ToolStripButton();
			toolBarButton2=new ToolStripButton();
			label1=new Label();
			timer2=new System.Windows.Forms.Timer();
			// timer2 ends a type-ahead word: its tick, 2500 ms after it starts, clears ksa.
			timer2.Interval=2500;
			timer2.Tick+=new EventHandler(timer2_Tick);

			listBox1.Sorted=false;
			fileSystemWatcher1.Filter = "*";
			fileSystemWatcher1.NotifyFilter = System.IO.NotifyFilters.FileName;
			fileSystemWatcher1.Changed += new FileSystemEventHandler(fileSystemWatcher1_Changed);
			fileSystemWatcher1.Created += new FileSystemEventHandler(fileSystemWatcher1_Created);
			fileSystemWatcher1.Deleted += new FileSystemEventHandler(fileSystemWatcher1_Deleted);
			fileSystemWatcher1.Renamed += new RenamedEventHandler(fileSystemWatcher1_Renamed);
			fileSystemWatcher2.Filter = "*";
			fileSystemWatcher2.NotifyFilter = System.IO.NotifyFilters.DirectoryName;
			fileSystemWatcher2.Deleted += new FileSystemEventHandler(fileSystemWatcher2_Deleted);
			fileSystemWatcher2.Renamed += new RenamedEventHandler(fileSystemWatcher2_Renamed);
			label1.Location=new Point(0,0);
			label1.AutoSize=true;
			label1.BackColor=System.Drawing.Color.White;
			label1.Font=new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
			listView1.BackgroundImageTiled=true;
			listView1.BorderStyle=BorderStyle.None;
			listView1.HideSelection=false;
			listView1.Scrollable=true;
			listView1.MultiSelect=false;
			listView1.View=View.LargeIcon;
			listView1.MouseDoubleClick +=new MouseEventHandler(listView1_MouseDoubleClick);
			listView1.MouseUp+=new MouseEventHandler(listView1_MouseUp);
			listView1.MouseEnter+=new EventHandler(listView1_MouseEnter);
			listView1.MouseLeave+=new EventHandler(listView1_MouseLeave);
			listView1.KeyDown+=new KeyEventHandler(listView1_KeyDown);
			listView1.KeyUp+=new KeyEventHandler(listView1_KeyUp);
			// Replaces the filter set above, so the first watcher reports both file and folder
			// name changes in the shown folder.
			fileSystemWatcher1.NotifyFilter=System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.DirectoryName;
			acp="";
			lfd=System.Text.Encoding.ASCII.GetString(alf);
		}
		/// <summary>
		/// Opens the selected entry through lab with mode 1, which shows a folder target in this
		/// view.
		/// </summary>
		private void mac(object sender, System.EventArgs e) {
			if(listView1.SelectedIndices.Count>0) {
				lab(aav[listView1.SelectedIndices[0]],1);
			}
		}
		/// <summary>
		/// Mode 2 makes lab pass a folder target to fm1.cn110 instead of showing it in this view.
		/// </summary>
		private void mbc(object sender, System.EventArgs e) {
			if(listView1.SelectedIndices.Count>0) {
				lab(aav[listView1.SelectedIndices[0]],2);
			}
		}
		private void mcc(object sender, System.EventArgs e) {
			System.Diagnostics.Process abb=new System.Diagnostics.Process();
			if(listView1.SelectedIndices.Count>0){
				// A new window is a new process of this program, with the target path passed as
				// its argument, in quotes so that a path with spaces stays one argument.
				abb.StartInfo.FileName = Path.GetDirectoryName(Application.ExecutablePath)+"\\LANNEVEL Mini Desktop.exe";
				abb.StartInfo.Arguments="\""+aav[listView1.SelectedIndices[0]]+"\"";
				abb.Start();
			}
		}
		/// <summary>
		/// Starts the selected path itself, so the shell opens it, and a folder opens in Windows
		/// Explorer.
		/// </summary>
		private void mdc(object sender, System.EventArgs e) {
			System.Diagnostics.Process abb=new System.Diagnostics.Process();
			if(listView1.SelectedIndices.Count>0){
				abb.StartInfo.FileName = aav[listView1.SelectedIndices[0]];
				abb.Start();
			}
		}
		/// <summary>
		/// Used by mnb, whose entries lead to files. lcb follows the shortcut and starts its
		/// target.
		/// </summary>
		private void nac(object sender, System.EventArgs e) {
			if(listView1.SelectedIndices.Count>0) {
				lcb(aav[listView1.SelectedIndices[0]]);
			}
		}
		/// <summary>
		/// Shows the shell properties dialog of the selected entry, but only when bn170 reports it
		/// as a shortcut.
		/// </summary>
		private void oac(object sender, System.EventArgs e) {
			System.Diagnostics.Process abb=new System.Diagnostics.Process();
			if(bn170(aav[listView1.SelectedIndices[0]])==1 && listView1.SelectedIndices.Count>0){
				abb.StartInfo.FileName = aav[listView1.SelectedIndices[0]];
				abb.StartInfo.Verb="properties";
				abb.Start();
			}
		}
		/// <summary>
		/// Properties of the shown folder, opened from the empty-area menu.
		/// </summary>
		private void obc(object sender, System.EventArgs e) {
			System.Diagnostics.Process abb=new System.Diagnostics.Process();
			abb.StartInfo.FileName=acp;
			abb.StartInfo.Verb="properties";
			abb.Start();
		}
		/// <summary>
		/// Reopens the shown folder through lab mode 2, so fm1.cn110 receives it.
		/// </summary>
		private void pac(object sender, System.EventArgs e) {
			lab(acp,2);
		}
		private void pbc(object sender, System.EventArgs e) {
			System.Diagnostics.Process abb=new System.Diagnostics.Process();
			abb.StartInfo.FileName = Path.GetDirectoryName(Application.ExecutablePath)+"\\LANNEVEL Mini Desktop.exe";
			// In quotes as in mcc, with a backslash before the closing quote doubled so that it
			// does not escape the quote.
			abb.StartInfo.Arguments="\""+acp+(acp.EndsWith("\\") ? "\\" : "")+"\"";
			abb.Start();
		}
		/// <summary>
		/// Starts the shown folder path through the shell.
		/// </summary>
		private void pcc(object sender, System.EventArgs e) {
			System.Diagnostics.Process abb=new System.Diagnostics.Process();
			abb.StartInfo.FileName=acp;
			abb.Start();
		}
		private void listView1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			bn150(e);
		}
		/// <summary>
		/// On a right click over an item, picks the menu by where the selected entry's shortcut
		/// chain ends (bn160: 0 folder, 1 file, 2 missing), and shows the Properties item only for
		/// shortcuts. A right click on empty space shows mnd. Each menu opens at the click point.
		/// </summary>
		private void bn150(System.Windows.Forms.MouseEventArgs e){
			Point abb=new Point(e.X, e.Y);
			if( e.Button == MouseButtons.Right ) {
				if(listView1.GetItemAt(e.X, e.Y)!=null) {
					sbyte knd = bn160(aav[listView1.SelectedIndices[0]]);
					if(knd==0){
						if(bn170(aav[listView1.SelectedIndices[0]])==1){
							mna.MenuItems[4].Visible=true;
						} else {
							mna.MenuItems[4].Visible=false;
						}
						mna.Show(listView1, abb );
					}
					if(knd==1){
						if(bn170(aav[listView1.SelectedIndices[0]])==1){
							mnb.MenuItems[1].Visible=true;
						} else {
							mnb.MenuItems[1].Visible=false;
						}
						mnb.Show(listView1, abb );
					};
					if(knd==2) {
						mnc.Show(listView1, abb );
					};
				} else {
					mnd.Show(listView1, abb );
				}
			}	
		}
		/// <summary>
		/// Returns 1 when the shell sees the path as a shortcut. It asks Shell32 for the parent
		/// folder and parses the file name within it.
		/// </summary>
		private sbyte bn170(string atg){
			Shell32.Shell als=new Shell32.ShellClass();
			Shell32.Folder alo;
			Shell32.FolderItem alt;
			alo=als.NameSpace(Directory.GetParent(atg).FullName);
			alt=alo.ParseName(Path.GetFileName(atg));
			if(alt.IsLink){
				return 1;
			}else{
				return 0;
			}
		}
		/// <summary>
		/// Follows shortcuts one hop at a time while the current path exists. A shortcut is
		/// replaced by its target, and anything else ends the walk with 0 for a folder or 1 for a
		/// file. A target that does not exist gives 2. Example: a.lnk pointing to an existing
		/// folder returns 0 after one hop.
		/// </summary>
		private sbyte bn160(String afl){
			Shell32.Folder alo;
			Shell32.FolderItem alt;
			string atg;
			Shell32.ShellLinkObject alu;
			Shell32.Shell als=new Shell32.ShellClass();
			atg=afl;
			while(File.Exists(atg)|Directory.Exists(atg)) {
				alo=als.NameSpace(Directory.GetParent(atg).FullName);
				alt=alo.ParseName(Path.GetFileName(atg));
				if(alt.IsLink){
					alu= (Shell32.ShellLinkObject)alt.GetLink;
					atg=alu.Path;
				}else{
					if(alt.IsFolder){
						return 0;
					}else{
						return 1;
					}
				};
			}
			return 2;
		}
		private void listView1_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e) {
			lca(e);
		}
		/// <summary>
		/// A double-click opens the item under the pointer in the same way as Enter.
		/// </summary>
		private void lca(System.Windows.Forms.MouseEventArgs e){
			System.Windows.Forms.ListViewItem abb = listView1.GetItemAt(e.X, e.Y);
			lcb(aav[abb.Index]);
		}
		/// <summary>
		/// Resolves afl like bn160 and acts on the end of the chain. The last shortcut's arguments
		/// and working folder go with the target; with no shortcut, the working folder is afl's own
		/// folder. With asw 1, a folder is shown here, recorded in history (gta acm 1), and written
		/// to fm1's address box; other values pass it to fm1.cn110. A file is started through lcc.
		/// </summary>
		private void lab(String afl, sbyte asw){
			Shell32.Shell als=new Shell32.ShellClass();
			Shell32.Folder alo;
			Shell32.FolderItem alt;
			string acm;
			string atg;
			string awd;
			atg=afl;
			acm="";
			awd=System.IO.Path.GetDirectoryName(afl);
			Shell32.ShellLinkObject alu;
			while(File.Exists(atg)|Directory.Exists(atg)) {
				alo=als.NameSpace(Directory.GetParent(atg).FullName);
				alt=alo.ParseName(Path.GetFileName(atg));
				if(alt.IsLink){
					alu= (Shell32.ShellLinkObject)alt.GetLink;
					atg=alu.Path;
					acm=alu.Arguments;
					awd=alu.WorkingDirectory;
				}else{
					if(alt.IsFolder){
						if(asw==1){
							gta(atg,0,1);
							fm1.toolStripTextBox1.Text=atg;
						}else{
							fm1.cn110(atg);
						}
					}else{
						lcc(atg, acm, awd);
					}
					return;
				}
			}
			// Reached only when the chain ends at a path that does not exist, and that last path
			// is shown.
			MessageBox.Show("Target file or folder \n"+atg+"\nnot found!", "LANNEVEL Mini Desktop", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
		/// <summary>
		/// Same walk as lab, but for a folder the choice between this view and fm1.cn110 comes from
		/// gka(), where 0 keeps it here.
		/// </summary>
		private void lcb(String afl){
			Shell32.Shell als=new Shell32.ShellClass();
			Shell32.Folder alo;
			Shell32.FolderItem alt;
			string acm;
			string atg;
			string awd;
			atg=afl;
			acm="";
			awd=System.IO.Path.GetDirectoryName(afl);
			Shell32.ShellLinkObject alu;
			while(File.Exists(atg)|Directory.Exists(atg)) {
				alo=als.NameSpace(Directory.GetParent(atg).FullName);
				alt=alo.ParseName(Path.GetFileName(atg));
				if(alt.IsLink){
					alu= (Shell32.ShellLinkObject)alt.GetLink;
					atg=alu.Path;
					acm=alu.Arguments;
					awd=alu.WorkingDirectory;
				}else{
					if(alt.IsFolder){
						if(gka()==0){
							gta(atg,0,1);
							fm1.toolStripTextBox1.Text=atg;
						}else{
							fm1.cn110(atg);
						}
					}else{
						lcc(atg, acm, awd);
					}
					return;
				}
			}
			MessageBox.Show("Target file or folder \n"+atg+"\nnot found!", "LANNEVEL Mini Desktop", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
		/// <summary>
		/// Starts a file with the arguments and working folder gathered from its shortcut.
		/// </summary>
		private void lcc(String atg, String acm, String awd){
			System.Diagnostics.Process abb=new System.Diagnostics.Process();
			abb.StartInfo.FileName = atg;
			abb.StartInfo.Arguments = acm;
			abb.StartInfo.WorkingDirectory = awd;
			abb.Start();
		}
		/// <summary>
		/// Used by the type-ahead search to cut both strings to a common length.
		/// </summary>
		private int min(int aav, int abv) {
			if(aav<=abv) {
				return aav;
			}else{
				return abv;
			}
		}
		private int max(int aav, int abv) {
			if(aav>=abv) {
				return aav;
			}else{
				return abv;
			}
		}
		private void listView1_MouseLeave(object sender, EventArgs e) {
		}
		/// <summary>
		/// Takes focus on hover so keystrokes reach listView1_KeyDown without a click.
		/// </summary>
		private void listView1_MouseEnter(object sender, EventArgs e) {
			listView1.Select();
			listView1.Focus();
		}
		/// <summary>
		/// Loads the look of folder cpt. Folder settings apply when cpt holds bif, the file starts
		/// with ake, and its Apply Folder Settings value is not 0. Otherwise default.ini next to
		/// the program is read, and if neither is found the built-in values are used. aci and agi
		/// get the "Applied - " mark on the source in use. It ends by refreshing asr, the
		/// background and ahi, and always returns 1.
		/// </summary>
		public sbyte an310(String cpt){
			sbyte bdv;
			string bia="";
			string ini=cpt+"\\"+bif;
			string acc = Path.GetDirectoryName(Application.ExecutablePath)+"\\default.ini";
			bia="";
			if(File.Exists(ini)){
				bia=File.ReadAllText(ini);
				// Keys start with \n, so they match only at a line start. A missing or bad value
				// gives the default of 1.
				bdv=(sbyte)gkv(bia, 1, "\nApply Folder Settings=", 10);
				if(!bia.StartsWith(ake, StringComparison.Ordinal)){
					bdv=0;
				}
			}else{
				bdv=0;
			};
			if(bdv==0){
				aci.Text="Applied - "+fm1.acs;
				agi.Text=fm1.ags;
				bia="";
				if(File.Exists(acc)){
					bia=File.ReadAllText(acc);
				}
			}else{
				aci.Text=fm1.acs;
				agi.Text="Applied - "+fm1.ags;
			};
			if(bia!=""){
				// Colors are hex OLE values with red in the low byte. "FF0000" gives 16711680,
				// which FromOle shows as blue, and 16777215 is white.
				aca=gkv(bia, 16777215, "\nBackground Color=", 16);
				acb=gkv(bia, 0, "\nText Color=", 16);
				aif=gks(bia, "\nImage File=", Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "default.png"));
				siw=(sbyte)gkv(bia, 1, "\nEnable Image=", 10);
				ais=(sbyte)gkv(bia, 2, "\nIcon Size=", 10);
				aso=(sbyte)gkv(bia, 1, "\nSort=", 10);
				atw=(sbyte)gkv(bia, 0, "\nTiled=", 10);
				// Sort is read, but aso ends as 1 whatever the file holds.
				aso=1;
			}else{
				// With no settings text, fixed defaults are used, with tiling on.
				atw=1;
				aca=16777215;
				acb=0;
				siw=1;
				asa=1;
				ais=2;
				aso=1;
				aif=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "default.png");
			};
			listView1.BackColor=ColorTranslator.FromOle(aca);
			listView1.ForeColor=ColorTranslator.FromOle(acb);
			listView1.BackgroundImageTiled=true;
			// A missing or unreadable image falls back to default.png beside the program.
			if(File.Exists(aif)){
				try{
					aim=Image.FromFile(aif);
				}catch{
					aim=Image.FromFile(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "default.png"));
				}
			}else{
				aim=Image.FromFile(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "default.png"));
			}
			if(atw==1 & siw==1 & aim!=null){	// set as background image when tiled is to be applied..
				listView1.BackgroundImage=aim;
			}
			gar();
			sia();
			// & binds tighter than |, so the last test is kaw being 1 together with a ratio that
			// differs from fm1.aca[0].asr. ahi stays enabled only for an untiled, shown image of
			// at least amx by amy and at most 800 by 600, with asa 5. For example, 640 by 480 with
			// amx 320, amy 240 and kaw 0 passes.
			if(aim.Width<amx|aim.Height<amy|atw==1|aim.Width>800|aim.Height>600|asa!=5|siw!=1|fm1.kaw==1 &(float)aim.Height/(float)aim.Width!=fm1.aca[0].asr){
				ahi.Enabled=false;
			}else{
				ahi.Enabled=true;
			}
			return 1;
		}
		/// <summary>
		/// Returns 1 when bit abv-1 of aav is set. abv 8 tests the sign bit, since aav is an sbyte.
		/// Example: aav 5 (binary 101) gives 1 for abv 1 and 3, and 0 for abv 2. Any abv outside 1
		/// to 8 gives 0.
		/// </summary>
		private sbyte cn110(sbyte aav, sbyte abv){
			sbyte bcb =0;
			switch(abv){
				case 1:
					if ((1 & aav) == 1) {
						bcb =1;
					}
				break;
				case 2:
					if ((2 & aav) == 2) {
						bcb=1;
					}
				break;
				case 3:
					if ((4 & aav) == 4) {
						bcb=1;
					}
				break;
				case 4:
					if ((8 & aav) == 8) {
						bcb=1;
					}
				break;
				case 5:
					if ((16 & aav) == 16) {
						bcb=1;
					}
				break;
				case 6:
					if ((32 & aav) == 32) {
						bcb=1;
					}
				break;
				case 7:
					if ((64 & aav) == 64) {
						bcb=1;
					}
				break;
				case 8:
					if ((aav)<0) {
						bcb=1;
					}
				break;
			}
			return bcb;
		}
		public void an122(){
		}
		private void an121(){
		}
		public void ssc() {
		}
		public void ssb(int szx, int szy) {
		}
		/// <summary>
		/// Shows folder bpt. The arf flags are read via cn110: value 1 forces a rebuild of the
		/// list, 2 skips fm1.pla, and 4 forces a settings reload. acm 1 records the folder in
		/// history, while the watchers pass 2, which does not. Both watchers stay off until the
		/// end, so no handler runs during the rebuild.
		/// </summary>
		public void gta(String bpt, sbyte arf, sbyte acm) {
			fileSystemWatcher1.EnableRaisingEvents=false;
			fileSystemWatcher2.EnableRaisingEvents=false;
			ImageList ail=new ImageList();
			sbyte aar=cn110(arf, 1);
			String dta=bpt;
			listBox2.Items.Clear();
			// For example, %USERPROFILE%\Desktop becomes a full path. Every comparison with acp
			// uses this expanded form.
			dta=Environment.ExpandEnvironmentVariables(dta);
			if(Directory.Exists(dta)){
				if(acw==1 && cn110(arf, 2)==0 && fm1.icp==1){
					fm1.pla();
				}
				// Settings are reloaded on a move to another folder, when fm1.icp is 0, or when
				// flag 4 is set.
				if(dta!=acp | fm1.icp==0 | cn110(arf, 3)==1){
					an310(dta);
				}
				// The list is rebuilt only on flag 1 or a folder change, so repeating the shown
				// folder without flag 1 keeps the current list.
				if(aar==1|dta!=acp){
					listView1.Clear();
					label1.Visible=false;
					listView1.LargeImageList=ail;
					switch(ais){
						case 1 :
							ail.ImageSize=new Size(24,24);
						break;
						case 2 :
							ail.ImageSize=new Size(32,32);
						break;
						case 3 :
							ail.ImageSize=new Size(48,48);
						break;
					}
					ail.ColorDepth=ColorDepth.Depth32Bit;
					try{
						aav=Directory.GetFileSystemEntries(dta, "*");
					}catch(UnauthorizedAccessException bex){
						// A folder that may not be read is shown empty, with the reason in label1.
						aav=new string[0];
						label1.Visible=true;
						label1.Text=bex.Message;
						label1.BringToFront();
					}
					// Each entry gets image index aaa, which matches the order in which icons are
					// added to ail.
					ListViewItem[] bca=new ListViewItem[aav.Length];
					int aaa;
					aaa=0;
					if(aav.Length>0){
						for(aaa=0;aaa<=aav.Length-1;aaa=aaa+1){
							bca[aaa]=new ListViewItem();
							if(File.Exists(aav[aaa])){
								// Shortcuts are shown without .lnk. Folders, and entries that are
								// neither file nor folder, get fdi.ico from the program's folder.
								if(Path.GetExtension(aav[aaa])==".lnk"){
									bca[aaa].Text=Path.GetFileNameWithoutExtension(aav[aaa]);
								}else{
									bca[aaa].Text=Path.GetFileName(aav[aaa]);
								}
								tic=Icon.ExtractAssociatedIcon(aav[aaa]);
							}else{
								if(Directory.Exists(aav[aaa])){
									bca[aaa].Text=Path.GetFileName(aav[aaa]);
								}
								tic=Icon.ExtractAssociatedIcon(Path.GetDirectoryName(Application.ExecutablePath)+"\\fdi.ico");
							};
							ail.Images.Add(tic);
							bca[aaa].ImageIndex=aaa;
							// Add returns the new position in listBox2. While listBox2 is unsorted
							// that position is aaa, so list view order matches aav, which every
							// handler indexes through SelectedIndices.
							int bch=listBox2.Items.Add(Path.GetFileName(aav[aaa]));
							listView1.Items.Insert(bch, bca[aaa]);
						}
					}
					if(dta!=acp){
						if(acm==1){
							// Forward entries after the selection are dropped before the new
							// folder is appended and selected. Example: with history A, B, C and B
							// selected, moving to D leaves A, B, D.
							if(listBox1.Items.Count>listBox1.SelectedIndex+1){
								for(int i=listBox1.Items.Count-1; i>=listBox1.SelectedIndex+1;i=i-1) {
									listBox1.Items.RemoveAt(i);
								}
							}
							listBox1.SelectedIndex=listBox1.Items.Add(dta);
							toolBarButton2.Enabled=false;
						}
						eba();
						fileSystemWatcher1.Path=dta;
						// The second watcher sits on the parent folder so that deleting or
						// renaming the shown folder itself is noticed. A root has no parent, so
						// it then sits on the root itself.
						fileSystemWatcher2.Path=(Directory.GetParent(dta)??new DirectoryInfo(dta)).FullName;
						acp=dta;
					}
				}
			}else{
				// A missing folder clears the view and shows a message, but it still counts as a
				// move: settings, history and acp follow it.
				listView1.Clear();
				label1.Visible=true;
				label1.Text="Directory not found.";
				label1.BringToFront();
				if(dta!=acp){
					an310(dta);
				}
				if(acm==1){
					if(listBox1.Items.Count>listBox1.SelectedIndex+1){
						for(int i=listBox1.Items.Count-1; i>=listBox1.SelectedIndex+1;i=i-1) {
							listBox1.Items.RemoveAt(i);
						}
					}
					listBox1.SetSelected(listBox1.Items.Add(dta),true);
					toolBarButton2.Enabled=false;
				}
				eba();
			}
			// The tab caption is the folder name, so listView1 must already have a parent here.
			listView1.Parent.Text=Path.GetFileName(dta);
			acp=dta;
			if(Directory.Exists(dta)){
				fileSystemWatcher1.Path=dta;
				fileSystemWatcher2.Path=(Directory.GetParent(dta)??new DirectoryInfo(dta)).FullName;
				acp=dta;
			}
			// Each watcher is turned on only when its path exists. After a move to a missing
			// folder, both watchers stay on their earlier paths.
			if(Directory.Exists(fileSystemWatcher1.Path)){
				fileSystemWatcher1.EnableRaisingEvents=true;
			}
			if(Directory.Exists(fileSystemWatcher2.Path)){
				fileSystemWatcher2.EnableRaisingEvents=true;
			}
		}
		/// <summary>
		/// Sets the list background. It uses the image itself when tiled, a copy stretched to the
		/// current list size when not tiled, and none when images are off. The stretched copy keeps
		/// its size until sia runs again.
		/// </summary>
		public void sia(){
			if(siw==1) {
				if(atw==1){	// Tiled
					listView1.BackgroundImage=aim;
				}else{
					if(aim!=null){
						Bitmap itc=new Bitmap(aim, listView1.Size);
						IntPtr acr=itc.GetHbitmap();
						Image acs=Image.FromHbitmap(acr);
						// acs holds its own copy, so the GDI bitmap and itc are freed here. Mono's
						// gdi32 has no DeleteObject, and there the call is skipped.
						try{
							DeleteObject(acr);
						}catch(EntryPointNotFoundException){
						}
						itc.Dispose();
						listView1.BackgroundImage=acs;
					}else{
						listView1.BackgroundImage=null;
					};
				};
			}else{
				listView1.BackgroundImage=null;
			}
		}
		/// <summary>
		/// Enables back (toolBarButton1) when an entry exists before the selection, and forward
		/// (toolBarButton2) when one exists after it. Example: with 3 entries and index 2 selected,
		/// back is on and forward is off.
		/// </summary>
		public void eba() {
			if(listBox1.Items.Count - 1 <= listBox1.SelectedIndex ) {
				toolBarButton2.Enabled = false;
			}else{
				toolBarButton2.Enabled = true;
			}
			if(listBox1.SelectedIndex <=0 ) {
				toolBarButton1.Enabled = false;
			}else{
				toolBarButton1.Enabled = true;
			}
		}
		/// <summary>
		/// Aspect ratio as height over width: 1 gives 0.75 (4:3), 2 gives 0.5625 (16:9), 3 gives
		/// 0.625 (16:10), 4 gives 3:2, and 5 uses the image's own ratio. When fm1.icp is 0 this
		/// view sets fm1.asr; otherwise it takes fm1's value. Other asa values leave asr as it was.
		/// </summary>
		private void gar(){
			if(fm1.icp==0){
				switch(asa){
					case 1 :
						asr=0.75f;
						break;
					case 2 :
						asr=0.5625f;
						break;
					case 3 :
						asr=0.625f;
						break;
					case 4 :
						asr=0.6666667f;
						break;
					case 5 :
						asr=(float)aim.Height/(float)aim.Width;
						break;
				}
				fm1.asr=asr;
			}else{
				asr=fm1.asr;
			}
		}
		/// <summary>
		/// Sort 2 makes listBox2 sorted, which changes the positions gta gets back from Add.
		/// </summary>
		private void gsa() {
			switch(aso){
				case 1:
					listBox2.Sorted=false;
				break;
				case 2:
					listBox2.Sorted=true;
				break;
			}
		}
		/// <summary>
		/// Returns the text after key abv up to the next CR LF. It returns adf when the key is
		/// absent, no CR LF follows, or the value is empty. Example: "\nImage File=C:\a.png"
		/// followed by CR LF gives C:\a.png.
		/// </summary>
		public string gks(String aav, string abv, string adf) {
			int bcf =1;
			string bdx="";
			int bdy=aav.IndexOf(abv);
			bcf=1;
			if(bdy!=-1){
				bdy=bdy+abv.Length;
				bcf=aav.IndexOf(lfd, bdy);
				if(bcf!=-1){
					bdx=aav.Substring(bdy, bcf-bdy);
				}
			}
			if(bdy==-1|bcf==-1|bdx.Length<=0){
				return adf;
			}else{
				return bdx;
			}
		}
		/// <summary>
		/// Uses the same lookup as gks, then parses the value as an integer in base abs (10 or 16
		/// here). Empty text, a missing key, a missing line end or a value that does not parse
		/// gives dvl. Example: Icon Size=3 gives 3, and Icon Size=x gives dvl.
		/// </summary>
		public int gkv(String aav, int dvl, String abv, int abs) {
			string bdg="";
			if(aav.Length==0){
				return dvl;
			}
			int bcg=aav.IndexOf(abv);
			if(bcg!=-1){
				bcg=bcg+abv.Length;
				int bdh=aav.IndexOf(lfd, bcg);
				if(bdh!=-1){
					bdg=aav.Substring(bcg, bdh-bcg);
					if(bdg.Length!=0){
						try{
							// This first parse only tests the value, and a throw returns the
							// default.
							System.Convert.ToInt32(bdg, abs);
						}catch{
							return dvl;
						}
						return System.Convert.ToInt32(bdg, abs);
					}else{
						return dvl;
					}
				}
			}
			return dvl;
		}
		/// <summary>
		/// Stops itself, so ksa is cleared once each time the timer is started.
		/// </summary>
		private void timer2_Tick(object sender, System.EventArgs e) {
			timer2.Stop();
			ksa="";
		}
		/// <summary>
		/// Letters A to Z extend ksa, and the first item whose upper-cased text starts with it is
		/// selected. The search runs from the selected item to the end, then once more from the
		/// top. Starting at the selected item keeps it selected while each further letter still
		/// matches.
		/// </summary>
		private void listView1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			string acw="";
			if(e.KeyCode==Keys.A){
				acw="A";
			}
			if(e.KeyCode==Keys.B){
				acw="B";
			}
			if(e.KeyCode==Keys.C){
				acw="C";
			}
			if(e.KeyCode==Keys.D){
				acw="D";
			}
			if(e.KeyCode==Keys.E){
				acw="E";
			}
			if(e.KeyCode==Keys.F){
				acw="F";
			}
			if(e.KeyCode==Keys.G){
				acw="G";
			}
			if(e.KeyCode==Keys.H){
				acw="H";
			}
			if(e.KeyCode==Keys.I){
				acw="I";
			}
			if(e.KeyCode==Keys.J){
				acw="J";
			}
			if(e.KeyCode==Keys.K){
				acw="K";
			}
			if(e.KeyCode==Keys.L){
				acw="L";
			}
			if(e.KeyCode==Keys.M){
				acw="M";
			}
			if(e.KeyCode==Keys.N){
				acw="N";
			}
			if(e.KeyCode==Keys.O){
				acw="O";
			}
			if(e.KeyCode==Keys.P){
				acw="P";
			}
			if(e.KeyCode==Keys.Q){
				acw="Q";
			}
			if(e.KeyCode==Keys.R){
				acw="R";
			}
			if(e.KeyCode==Keys.S){
				acw="S";
			}
			if(e.KeyCode==Keys.T){
				acw="T";
			}
			if(e.KeyCode==Keys.U){
				acw="U";
			}
			if(e.KeyCode==Keys.V){
				acw="V";
			}
			if(e.KeyCode==Keys.W){
				acw="W";
			}
			if(e.KeyCode==Keys.X){
				acw="X";
			}
			if(e.KeyCode==Keys.Y){
				acw="Y";
			}
			if(e.KeyCode==Keys.Z){
				acw="Z";
			}
			ksa=ksa+acw;
			timer2.Start();
			if(acw!=""){
				int bdm;
				if(listView1.SelectedIndices.Count>0){
					bdm=listView1.SelectedIndices[0];
				}else{
					bdm=0;
				}
				int bec;
				for(int bed=0; bed<=1;bed=bed+1){
					bec=0;
					for(; bdm<=listView1.Items.Count-1 & bec==0;bdm=bdm+1){
						// Both sides are cut to the shorter length, so item "A" matches ksa "AB".
						// Example: ksa "DO" skips "Desktop" and selects "docs".
						if(listView1.Items[bdm].Text.Substring(0, min(ksa.Length, listView1.Items[bdm].Text.Length)).ToUpper()==ksa.Substring(0, min(ksa.Length, listView1.Items[bdm].Text.Length))){
							listView1.Items[bdm].Selected=true;
							listView1.EnsureVisible(listView1.SelectedIndices[0]);
							bec=1;
						}
					}
					if(bec==0){
						bdm=0;
					}else{
						// bed 2 ends the outer loop after a match. With no match in either pass,
						// the selection does not change.
						bed=2;
					}
				}
			}
			if(e.KeyCode==Keys.ControlKey){
				akd=1;
			}
			if(e.KeyCode==Keys.Return && listView1.SelectedIndices.Count>0){
				lcb(aav[listView1.SelectedIndices[0]]);
			}
			if(e.KeyCode==Keys.ShiftKey){
				bkd=1;
				fm1.button1.Select();
			}
			// Delete sends the entry to the Recycle Bin. Shortcuts are always deleted, and other
			// entries only when fm1.maw is not 0. Only error dialogs are shown, with no
			// confirmation.
			if(e.KeyCode==Keys.Delete && listView1.SelectedIndices.Count>0){
				int ded=listView1.SelectedIndices[0];
				if(Path.GetExtension(aav[ded])!=".lnk" & fm1.maw==0){
					return;
				}
				if(Directory.Exists(aav[ded])){
					FileSystem.DeleteDirectory(aav[ded], UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
				}else{
					FileSystem.DeleteFile(aav[ded], UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
				}
			}
		}
		private void listView1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyCode==Keys.ControlKey){
				akd=0;
			}
			if(e.KeyCode==Keys.ShiftKey){
				bkd=0;
			}
		}
		/// <summary>
		/// Each watcher event rebuilds the shown folder with flag 1 and no history (acm 2), unless
		/// fm1.fww is 0. acw is 0 meanwhile, so gta skips fm1.pla. The handlers run on the list's
		/// thread through SynchronizingObject.
		/// </summary>
		private void fileSystemWatcher1_Created(object sender, System.IO.FileSystemEventArgs e) {
			if(fm1.fww==0){return;}
			acw=0;
			gta(acp, 1, 2);
			acw=1;
		}
		private void fileSystemWatcher1_Renamed(object sender, System.IO.RenamedEventArgs e) {
			if(fm1.fww==0){return;}
			acw=0;
			gta(acp, 1, 2);
			acw=1;
		}
		private void fileSystemWatcher1_Changed(object sender, System.IO.FileSystemEventArgs e) {
			if(fm1.fww==0){return;}
			acw=0;
			gta(acp, 1, 2);
			acw=1;
		}
		private void fileSystemWatcher1_Deleted(object sender, System.IO.FileSystemEventArgs e) {
			if(fm1.fww==0){return;}
			acw=0;
			gta(acp, 1, 2);
			acw=1;
		}
		/// <summary>
		/// Any deleted or renamed folder in the parent also triggers this. If it was the shown
		/// folder, gta then finds it missing and shows "Directory not found."
		/// </summary>
		private void fileSystemWatcher2_Deleted(object sender, System.IO.FileSystemEventArgs e) {
			if(fm1.fww==0){return;}
			acw=0;
			gta(acp, 1, 2);
			acw=1;
		}
		private void fileSystemWatcher2_Renamed(object sender, System.IO.RenamedEventArgs e) {
			if(fm1.fww==0){return;}
			acw=0;
			gta(acp, 1, 2);
			acw=1;
		}
	}
}
