/*
 * Starts the Windows Forms application with visual styles and runs MainForm until that form
 * closes.
 */
using System;
using System.Windows.Forms;
using LJWatcher.Gui;

namespace LJWatcher
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
