/*
 * Starts the Windows Forms message loop with visual styles enabled and runs Form1 until it closes.
 */
using System;
using System.Windows.Forms;

namespace Balance
{
	static class Program
	{
		/// <summary>
		/// Точка входа программы.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}
	}
}
