/*
 * Builds a browser window with a Settings menu, a toolbar holding an address box and a Go button,
 * and a tab control whose pages each pair with one Aca at the same index of the aca array. cn110
 * adds a tab and its Aca, and opens a path there through gta. The constructor opens the first
 * argument, or the Desktop, and only then sets icp to 1. Go, Enter, Back and Forward all act on
 * the selected tab's Aca, and changing tabs brings that Aca's buttons and acp into the toolbar.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace TORDEREL {
	public class Form1 : Form {
		public ToolStrip toolStrip1;
		public ToolStripTextBox toolStripTextBox1;
		public Button button1;
		public TabControl tabControl1;
		/// <summary>
		/// Grows by one in cn110 together with each new tab page, so aca[i] belongs to TabPages[i];
		/// the handlers index it by SelectedIndex.
		/// </summary>
		public Aca[] aca=new Aca[0];
		public float asr;
		public sbyte icp=0;
		public sbyte kaw=0;
		public sbyte maw=0;
		public sbyte fww=1;
		public string acs="Default settings";
		public string ags="Folder settings";
		private MainMenu mainMenu1=new MainMenu();
		/// <summary>
		/// These three menu items are handed to every Aca that cn110 creates, so all tabs share the
		/// same instances.
		/// </summary>
		private MenuItem aci=new MenuItem();
		private MenuItem agi=new MenuItem();
		private MenuItem ahi=new MenuItem("Background image");

		public Form1(string[] acl) {
			toolStrip1=new ToolStrip();
			toolStripTextBox1=new ToolStripTextBox();
			button1=new Button();
			tabControl1=new TabControl();
			mainMenu1.MenuItems.Add(new MenuItem("Settings", new MenuItem[]{aci, agi, ahi}));
			Menu=mainMenu1;
			// Mono sizes the hosted box by its text: a minimum width keeps room to type in it.
			toolStripTextBox1.Control.MinimumSize=new Size(400, 0);
			toolStripTextBox1.KeyDown+=new KeyEventHandler(toolStripTextBox1_KeyDown);
			button1.Text="Go";
			button1.Click+=new EventHandler(button1_Click);
			toolStrip1.Items.Add(toolStripTextBox1);
			toolStrip1.Items.Add(new ToolStripControlHost(button1));
			tabControl1.Dock=DockStyle.Fill;
			tabControl1.SelectedIndexChanged+=new EventHandler(tabControl1_SelectedIndexChanged);
			// The toolbar is added last so it docks first and takes the top edge; the filling tab
			// control then gets the space that remains.
			Controls.Add(tabControl1);
			Controls.Add(toolStrip1);
			Size=new Size(800, 600);
			if(acl.Length>0){
				cn110(acl[0]);
			}else{
				cn110(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
			}
			icp=1;
		}
		public void cn110(string path) {
			Aca a=new Aca();
			a.fm1=this;
			a.aci=aci;
			a.agi=agi;
			a.ahi=ahi;
			a.toolBarButton1.Text="Back";
			a.toolBarButton1.Click+=new EventHandler(toolBarButton1_Click);
			a.toolBarButton2.Text="Forward";
			a.toolBarButton2.Click+=new EventHandler(toolBarButton2_Click);
			// The Aca is appended before its page is added, so a selection event raised by adding
			// the page can already find this entry.
			Array.Resize(ref aca, aca.Length+1);
			aca[aca.Length-1]=a;
			TabPage tp=new TabPage();
			a.listView1.Dock=DockStyle.Fill;
			// Added before the list view, the label sits in front of it in z-order.
			tp.Controls.Add(a.label1);
			tp.Controls.Add(a.listView1);
			tabControl1.TabPages.Add(tp);
			a.gta(path, 0, 1);
			tabControl1.SelectedTab=tp;
			// Called directly because selecting a tab that is already selected, such as the first
			// one, raises no change event.
			tabControl1_SelectedIndexChanged(tabControl1, EventArgs.Empty);
		}
		public void pla() {
			var sp = new System.Media.SoundPlayer();
			sp.SoundLocation = Path.GetDirectoryName(Application.ExecutablePath) + @"\bts.wav";
			// Load reads the file at once, so a missing bts.wav throws here.
			sp.Load();
			sp.Play();
			sp.Dispose();
		}
		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e) {
			Aca a=aca[tabControl1.SelectedIndex];
			// Removing every tab's pair before inserting the selected one leaves a single
			// Back/Forward pair in the toolbar.
			foreach(Aca b in aca){
				toolStrip1.Items.Remove(b.toolBarButton1);
				toolStrip1.Items.Remove(b.toolBarButton2);
			}
			toolStrip1.Items.Insert(0, a.toolBarButton1);
			toolStrip1.Items.Insert(1, a.toolBarButton2);
			toolStripTextBox1.Text=a.acp;
		}
		private void toolStripTextBox1_KeyDown(object sender, KeyEventArgs e) {
			if(e.KeyCode==Keys.Return){
				button1_Click(sender, e);
			}
		}
		private void button1_Click(object sender, EventArgs e) {
			aca[tabControl1.SelectedIndex].gta(toolStripTextBox1.Text, 0, 1);
		}
		private void toolBarButton1_Click(object sender, EventArgs e) {
			hst(-1);
		}
		private void toolBarButton2_Click(object sender, EventArgs e) {
			hst(1);
		}
		/// <summary>
		/// d is -1 for Back and 1 for Forward. With history entry 1 selected, Back selects entry 0
		/// and opens it through gta with 0,0 instead of the 0,1 that Go passes.
		/// </summary>
		private void hst(int d) {
			Aca a=aca[tabControl1.SelectedIndex];
			a.listBox1.SelectedIndex=a.listBox1.SelectedIndex+d;
			a.gta(a.listBox1.SelectedItem.ToString(), 0, 0);
			toolStripTextBox1.Text=a.acp;
			a.eba();
		}
	}
}
