/*
 * Drives Form1 and its Aca tabs against real folders under the temp path, with no parallel runs,
 * because the tests share the UI thread, environment variables, a cross-thread check flag and the
 * bts.wav file. Helpers use reflection to read private fields and to call protected On... methods,
 * so keys and clicks go through the controls' own handlers. Shortcuts are written byte by byte in
 * the layout that ShellLinkObject reads. Entry runs the xUnit console runner in-process and ends
 * the process directly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TORDEREL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Carries the ContextMenu that raised Popup, so the right-click test can tell which menu appeared.
/// </summary>
class Shown : Exception {
	public ContextMenu menu;
}

public class Jobs {
	/// <summary>
	/// Covers public, private, instance and static members, so private Aca fields and protected
	/// On... methods are all found.
	/// </summary>
	const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	static string dir(params string[] subs) {
		// A GUID in "N" form gives 32 hex digits, so each call gets a fresh folder, and dir("sub")
		// also creates its sub folder.
		string d = Path.Combine(Path.GetTempPath(), "tdr" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(d);
		foreach (string s in subs) Directory.CreateDirectory(Path.Combine(d, s));
		return d;
	}

	static Form1 open(string path) {
		var f = new Form1(new[] { path });
		// Show, then DoEvents, lets pending messages run before the test asserts; the path goes in
		// as the command-line argument.
		f.Show();
		Application.DoEvents();
		return f;
	}

	/// <summary>
	/// GetField returns null for an unknown name, so a misspelt name fails here with a
	/// NullReferenceException.
	/// </summary>
	static T field<T>(object o, string name) => (T)o.GetType().GetField(name, all).GetValue(o);

	// Raises a control's event through its own On... method, as a user's key or click would.
	static void raise(object c, string name, EventArgs e) {
		try {
			// The method is chosen by the exact type of e, so a KeyEventArgs picks
			// OnKeyDown(KeyEventArgs).
			c.GetType().GetMethod(name, all, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
		} catch (TargetInvocationException x) {
			// Unwraps the reflection wrapper so the test catches the handler's own exception, such
			// as Shown or FileNotFoundException.
			throw x.InnerException;
		}
	}

	static void key(Aca a, Keys k) => raise(a.listView1, "OnKeyDown", new KeyEventArgs(k));

	static int item(Aca a, string text) {
		// Returns the first item whose text matches exactly, or -1; select then throws on -1.
		for (int i = 0; i < a.listView1.Items.Count; i++)
			if (a.listView1.Items[i].Text == text) return i;
		return -1;
	}

	static void select(Aca a, string text) => a.listView1.Items[item(a, text)].Selected = true;

	static string[] texts(Aca a) => a.listView1.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

	static void wait(Func<bool> ok) {
		// Polls up to 100 times, every 100 ms, about ten seconds in all, pumping messages so that
		// refreshes queued to the UI thread run. On timeout it returns quietly and the next Assert
		// reports the failure.
		for (int i = 0; i < 100 && !ok(); i++) {
			Thread.Sleep(100);
			Application.DoEvents();
		}
	}

	// A shortcut in the Shell Link binary format: header, LinkInfo with the local path, then
	// the working directory and the arguments in UTF-16.
	static void lnk(string path, string target, string wd = null, string args = null) {
		var m = new MemoryStream();
		var w = new BinaryWriter(m);
		// The header size 0x4C, which the reader takes from offset 0 as the start of the data
		// after the header.
		w.Write(0x4C);
		w.Write(new byte[16]);
		// Flags at offset 20: 0x2 LinkInfo and 0x80 Unicode strings. 0x10 and 0x20 are the
		// reader's 0x4<<2 and 0x4<<3, its working directory and arguments slots.
		w.Write(0x2 | 0x80 | (wd != null ? 0x10 : 0) | (args != null ? 0x20 : 0));
		// 4+16+4+52 bytes make the 76-byte header.
		w.Write(new byte[52]);
		byte[] t = Encoding.UTF8.GetBytes(target);
		// Seven ints of LinkInfo: size, header size, flags, offsets. The reader joins the string
		// at the fifth (28) with the one at the seventh. For a 10-byte target, size is 40 and the
		// suffix offset is 39, the second zero byte, so the suffix is empty.
		foreach (int v in new[] { 28 + t.Length + 2, 28, 1, 0, 28, 0, 28 + t.Length + 1 }) w.Write(v);
		w.Write(t);
		// Two zero bytes: the path's terminator and the empty suffix.
		w.Write((short)0);
		foreach (string s in new[] { wd, args }) {
			if (s == null) continue;
			// The count is in characters; the reader doubles it when the Unicode flag is set.
			w.Write((ushort)s.Length);
			w.Write(Encoding.Unicode.GetBytes(s));
		}
		File.WriteAllBytes(path, m.ToArray());
	}

	[Fact]
	public void Start_opens_the_window_on_the_folder_argument() {
		string d = dir("sub");
		string shown = null;
		int count = -1;
		EventHandler idle = null;
		idle = (s, e) => {
			Application.Idle -= idle;
			var f = Application.OpenForms.OfType<Form1>().Last();
			shown = f.toolStripTextBox1.Text;
			count = f.aca[0].listView1.Items.Count;
			f.Close();
		};
		Application.Idle += idle;
		typeof(Form1).Assembly.GetType("TORDEREL.Program").GetMethod("Main", all).Invoke(null, new object[] { new[] { d } });
		Assert.Equal(d, shown);
		Assert.Equal(1, count);
	}

	[Fact]
	public void Shows_items_with_shortcuts_without_lnk_and_the_folder_name_on_the_tab() {
		string d = dir("sub");
		File.WriteAllText(Path.Combine(d, "a.txt"), "a");
		lnk(Path.Combine(d, "go.lnk"), Path.Combine(d, "sub"));
		using (var f = open(d)) {
			Aca a = f.aca[0];
			Assert.Equal(new[] { "a.txt", "go", "sub" }, texts(a).OrderBy(x => x).ToArray());
			Assert.Equal(3, a.listView1.LargeImageList.Images.Count);
			Assert.Equal(Path.GetFileName(d), f.tabControl1.TabPages[0].Text);
			Assert.False(a.label1.Visible);
		}
	}

	[Fact]
	public void A_missing_path_shows_directory_not_found() {
		using (var f = open(Path.Combine(dir(), "gone"))) {
			Assert.True(f.aca[0].label1.Visible);
			Assert.Equal("Directory not found.", f.aca[0].label1.Text);
			Assert.Empty(f.aca[0].listView1.Items);
		}
	}

	[Fact]
	public void Go_shows_the_typed_path_with_environment_variables_expanded() {
		string d = dir("sub");
		Environment.SetEnvironmentVariable("TDRDIR", d);
		using (var f = open(dir())) {
			f.toolStripTextBox1.Text = "%TDRDIR%";
			raise(f.button1, "OnClick", EventArgs.Empty);
			Assert.Equal(d, f.aca[0].acp);
			Assert.Equal(new[] { "sub" }, texts(f.aca[0]));
			f.toolStripTextBox1.Text = Path.GetPathRoot(d);
			raise(f.button1, "OnClick", EventArgs.Empty);
			Assert.Equal(Path.GetPathRoot(d), f.aca[0].acp);
		}
	}

	[Fact]
	public void Enter_on_a_subfolder_shows_it_in_place_and_grows_the_history() {
		string d = dir("sub");
		File.WriteAllText(Path.Combine(d, "sub", "in.txt"), "");
		using (var f = open(d)) {
			Aca a = f.aca[0];
			select(a, "sub");
			key(a, Keys.Return);
			Assert.Equal(Path.Combine(d, "sub"), a.acp);
			Assert.Equal(new[] { "in.txt" }, texts(a));
			Assert.Equal(Path.Combine(d, "sub"), f.toolStripTextBox1.Text);
			Assert.Equal(2, a.listBox1.Items.Count);
			Assert.Single(f.aca);
		}
	}

	[Fact]
	public void Enter_on_a_shortcut_to_a_shortcut_to_a_folder_shows_that_folder() {
		string d = dir("far");
		lnk(Path.Combine(d, "one.lnk"), Path.Combine(d, "far"));
		lnk(Path.Combine(d, "two.lnk"), Path.Combine(d, "one.lnk"));
		using (var f = open(d)) {
			select(f.aca[0], "two");
			key(f.aca[0], Keys.Return);
			Assert.Equal(Path.Combine(d, "far"), f.aca[0].acp);
		}
	}

	[Fact]
	public void Enter_on_a_shortcut_to_a_script_starts_it_with_its_arguments_in_its_working_directory() {
		string d = dir("work");
		string sh = Path.Combine(d, "run.sh");
		File.WriteAllText(sh, "#!/bin/sh\npwd > out.txt\necho \"$1\" >> out.txt\n");
		Process.Start("chmod", "+x " + sh).WaitForExit();
		lnk(Path.Combine(d, "run.lnk"), sh, Path.Combine(d, "work"), "hello");
		string o = Path.Combine(d, "work", "out.txt");
		using (var f = open(d)) {
			select(f.aca[0], "run");
			key(f.aca[0], Keys.Return);
			wait(() => File.Exists(o) && File.ReadAllText(o).Contains("hello"));
			Assert.Equal(Path.Combine(d, "work") + "\nhello\n", File.ReadAllText(o));
		}
	}

	[Fact]
	public void Context_menus_follow_the_kind_of_item() {
		string d = dir("sub");
		File.WriteAllText(Path.Combine(d, "a.txt"), "");
		lnk(Path.Combine(d, "tosub.lnk"), Path.Combine(d, "sub"));
		lnk(Path.Combine(d, "broken.lnk"), Path.Combine(d, "nothing"));
		using (var f = open(d)) {
			Aca a = f.aca[0];
			var menus = new[] { "mna", "mnb", "mnc", "mnd" }.Select(n => field<ContextMenu>(a, n)).ToArray();
			// Show waits in the menu's own loop: the test leaves it from Popup, knowing which menu it was.
			foreach (var m in menus) m.Popup += (s, e) => throw new Shown { menu = (ContextMenu)s };
			Func<string, ContextMenu> right = text => {
				// null clicks near the bottom-right corner, away from the few items; otherwise the
				// click lands 2 pixels inside the item's rectangle.
				var r = text == null ? new Rectangle(a.listView1.Width - 5, a.listView1.Height - 5, 1, 1) : a.listView1.GetItemRect(item(a, text));
				if (text != null) select(a, text);
				try {
					raise(a.listView1, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, r.X + 2, r.Y + 2, 0));
				} catch (Shown x) {
					return x.menu;
				}
				return null;
			};
			Assert.Same(menus[0], right("sub"));
			Assert.False(menus[0].MenuItems[4].Visible);
			Assert.Same(menus[0], right("tosub"));
			Assert.True(menus[0].MenuItems[4].Visible);
			Assert.Same(menus[1], right("a.txt"));
			Assert.False(menus[1].MenuItems[1].Visible);
			Assert.Same(menus[2], right("broken"));
			Assert.Same(menus[3], right(null));
		}
	}

	[Fact]
	public void Open_in_a_new_tab_makes_a_second_tab_and_the_address_box_follows_the_tab() {
		string d = dir("sub");
		using (var f = open(d)) {
			select(f.aca[0], "sub");
			field<MenuItem[]>(f.aca[0], "mia")[1].PerformClick();
			Assert.Equal(2, f.aca.Length);
			Assert.Equal(1, f.tabControl1.SelectedIndex);
			Assert.Equal(Path.Combine(d, "sub"), f.aca[1].acp);
			Assert.Equal("sub", f.tabControl1.TabPages[1].Text);
			Assert.Equal(Path.Combine(d, "sub"), f.toolStripTextBox1.Text);
			f.tabControl1.SelectedIndex = 0;
			Assert.Equal(d, f.toolStripTextBox1.Text);
			Assert.Contains(f.aca[0].toolBarButton1, f.toolStrip1.Items.Cast<ToolStripItem>());
			Assert.DoesNotContain(f.aca[1].toolBarButton1, f.toolStrip1.Items.Cast<ToolStripItem>());
		}
	}

	[Fact]
	public void The_background_menu_reopens_the_folder_in_a_new_tab() {
		string d = dir();
		using (var f = open(d)) {
			var mnd = field<ContextMenu>(f.aca[0], "mnd");
			Assert.Equal(new[] { "Reopen in a new tab", "Reopen in a new window", "Open with Windows Explorer", "Properties" },
				mnd.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray());
			mnd.MenuItems[0].PerformClick();
			Assert.Equal(2, f.aca.Length);
			Assert.Equal(d, f.aca[1].acp);
		}
	}

	[Fact]
	public void Explorer_and_properties_hand_the_folder_to_the_desktop_shell() {
		using (var f = open(dir())) {
			var mnd = field<ContextMenu>(f.aca[0], "mnd");
			// These machines have no desktop shell: Mono refuses to start a folder.
			Assert.Throws<Win32Exception>(() => mnd.MenuItems[2].PerformClick());
			Assert.Throws<Win32Exception>(() => mnd.MenuItems[3].PerformClick());
		}
	}

	[Fact]
	public void Back_and_forward_walk_the_history_and_enable_their_buttons() {
		string d = dir("sub");
		using (var f = open(d)) {
			Aca a = f.aca[0];
			Assert.False(a.toolBarButton1.Enabled);
			f.toolStripTextBox1.Text = Path.Combine(d, "sub");
			raise(f.toolStripTextBox1, "OnKeyDown", new KeyEventArgs(Keys.Return));
			Assert.True(a.toolBarButton1.Enabled);
			Assert.False(a.toolBarButton2.Enabled);
			a.toolBarButton1.PerformClick();
			Assert.Equal(d, a.acp);
			Assert.Equal(d, f.toolStripTextBox1.Text);
			Assert.False(a.toolBarButton1.Enabled);
			Assert.True(a.toolBarButton2.Enabled);
			a.toolBarButton2.PerformClick();
			Assert.Equal(Path.Combine(d, "sub"), a.acp);
			Assert.True(a.toolBarButton1.Enabled);
			Assert.False(a.toolBarButton2.Enabled);
		}
	}

	[Fact]
	public void Typed_letters_select_the_next_item_that_begins_with_them() {
		string d = dir();
		foreach (string n in new[] { "alpha", "beta", "bravo" }) File.WriteAllText(Path.Combine(d, n), "");
		using (var f = open(d)) {
			Aca a = f.aca[0];
			key(a, Keys.B);
			key(a, Keys.R);
			Assert.Equal("bravo", a.listView1.SelectedItems[0].Text);
			Assert.Equal("BR", a.ksa);
		}
	}

	[Fact]
	public void Delete_sends_a_shortcut_away_and_a_folder_only_when_maw_allows() {
		string d = dir("sub");
		File.WriteAllText(Path.Combine(d, "keep.txt"), "");
		lnk(Path.Combine(d, "s.lnk"), Path.Combine(d, "sub"));
		using (var f = open(d)) {
			Aca a = f.aca[0];
			select(a, "keep.txt");
			key(a, Keys.Delete);
			Assert.True(File.Exists(Path.Combine(d, "keep.txt")));
			select(a, "s");
			key(a, Keys.Delete);
			Assert.False(File.Exists(Path.Combine(d, "s.lnk")));
			f.maw = 1;
			select(a, "sub");
			key(a, Keys.Delete);
			Assert.False(Directory.Exists(Path.Combine(d, "sub")));
		}
	}

	[Fact]
	public void The_list_refreshes_when_a_file_appears_or_the_folder_is_renamed() {
		string d = dir("shown");
		string s = Path.Combine(d, "shown");
		// A control used from the watcher's own thread then throws, as under a debugger.
		Control.CheckForIllegalCrossThreadCalls = true;
		using (var f = open(s)) {
			Aca a = f.aca[0];
			File.WriteAllText(Path.Combine(s, "new.txt"), "");
			// The refresh holds both watchers off until it ends.
			wait(() => texts(a).Contains("new.txt") && field<FileSystemWatcher>(a, "fileSystemWatcher2").EnableRaisingEvents);
			Assert.Equal(new[] { "new.txt" }, texts(a));
			Directory.Move(s, s + "2");
			// Once the watched folder has moved away, the label should show the not-found message.
			wait(() => a.label1.Text != "");
			Assert.Equal("Directory not found.", a.label1.Text);
		}
	}

	/// <summary>
	/// Puts the same four settings under either Aca's private header text ake or some other first
	/// line.
	/// </summary>
	static string settings(bool header) {
		string ake = field<string>(new Aca(), "ake");
		return (header ? ake : "[other settings header here]") +
			"\r\nApply Folder Settings=1\r\nBackground Color=0000FF\r\nText Color=00FF00\r\nIcon Size=3\r\n";
	}

	[Fact]
	public void A_folder_settings_file_with_the_header_sets_colours_and_icon_size() {
		string d = dir();
		File.WriteAllText(Path.Combine(d, new Aca().bif), settings(true));
		using (var f = open(d)) {
			Aca a = f.aca[0];
			Assert.Equal(Color.Red.ToArgb(), a.listView1.BackColor.ToArgb());
			Assert.Equal(Color.Lime.ToArgb(), a.listView1.ForeColor.ToArgb());
			Assert.Equal(new Size(48, 48), a.listView1.LargeImageList.ImageSize);
			Assert.Equal(f.acs, a.aci.Text);
			Assert.Equal("Applied - " + f.ags, a.agi.Text);
			Assert.NotNull(a.listView1.BackgroundImage);
		}
	}

	[Fact]
	public void A_folder_settings_file_without_the_header_falls_back_to_the_defaults() {
		string d = dir();
		File.WriteAllText(Path.Combine(d, new Aca().bif), settings(false));
		using (var f = open(d)) {
			Aca a = f.aca[0];
			Assert.Equal(Color.White.ToArgb(), a.listView1.BackColor.ToArgb());
			Assert.Equal(Color.Black.ToArgb(), a.listView1.ForeColor.ToArgb());
			Assert.Equal(new Size(32, 32), a.listView1.LargeImageList.ImageSize);
			Assert.Equal("Applied - " + f.acs, a.aci.Text);
			Assert.Equal(f.ags, a.agi.Text);
		}
	}

	[Fact]
	public void The_navigation_sound_plays_on_a_users_open_and_not_on_start() {
		string wav = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "bts.wav");
		string d = dir("sub");
		// Without bts.wav, playing the sound throws: that shows when it is played.
		File.Move(wav, wav + ".away");
		try {
			using (var f = open(d)) {
				select(f.aca[0], "sub");
				Assert.IsType<FileNotFoundException>(Assert.ThrowsAny<Exception>(() => key(f.aca[0], Keys.Return)).GetBaseException());
			}
		} finally {
			// Puts the file back even when an assert fails, because later tests play it.
			File.Move(wav + ".away", wav);
		}
	}
}

// Mono can abort in its shutdown while the runner's watchdog thread starts a timer, after the
// results are written: the process ends at once with the runner's exit code.
public static class Entry {
	/// <summary>
	/// _exit ends the process at once, skipping the runtime's own shutdown.
	/// </summary>
	[DllImport("libc")]
	static extern void _exit(int code);

	public static int Main(string[] args) {
		int rc = Xunit.Runner.InProc.SystemConsole.ConsoleRunner.Run(args).GetAwaiter().GetResult();
		// _exit does not flush managed buffers, so the results are flushed first.
		Console.Out.Flush();
		_exit(rc);
		// Never reached after _exit; it stays because Main returns int.
		return rc;
	}
}
