using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Drives the plug-in's modal dialogs as a person would, from a Timer that
/// looks at Application.OpenForms, and starts the board stand-in.
/// </summary>
static class Ui
{
    /// <summary>The folder of the test assembly, where profile.xml and Board.exe are copied.</summary>
    static readonly string Folder = Path.GetDirectoryName(typeof(Ui).Assembly.Location);

    /// <summary>
    /// Runs modal, handing each form that opens to answer once; message boxes
    /// are closed and their captions returned.
    /// </summary>
    public static List<string> Drive(Action modal, Action<Form> answer)
    {
        List<string> captions = new List<string>();
        HashSet<Form> seen = new HashSet<Form>();
        Timer timer = new Timer();
        timer.Interval = 200;
        timer.Tick += (s, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(seen.Add).ToList())
            {
                if (form.GetType().Name == "MessageBoxForm")
                {
                    captions.Add(form.Text);
                    form.BeginInvoke(new Action(form.Close));
                }
                else
                {
                    form.BeginInvoke(new Action(() => answer(form)));
                }
            }
        };
        timer.Start();
        try
        {
            modal();
        }
        finally
        {
            timer.Dispose();
        }
        return captions;
    }

    public static T Find<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }

    /// <summary>Waits, keeping the dialog alive, until the board information has been read.</summary>
    public static string BoardInfo(Form dialog)
    {
        Label info = Find<Label>(dialog, "lblSysInfo");
        DateTime deadline = DateTime.Now.AddSeconds(10);
        while (info.Text == "Lendo informacoes da placa..." && DateTime.Now < deadline)
        {
            Application.DoEvents();
        }
        return info.Text;
    }

    /// <summary>Picks a file in the Open dialog.</summary>
    public static void Open(Form fileDialog, string fileName)
    {
        fileDialog.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = fileName;
        fileDialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
    }

    /// <summary>A temp copy of the stand-in host's profile.</summary>
    public static string Profile()
    {
        string profile = Path.GetTempFileName();
        File.Copy(Path.Combine(Folder, "profile.xml"), profile, true);
        return profile;
    }

    /// <summary>Starts the board stand-in and waits until it listens.</summary>
    public static Process Board(string serial, string flashFile)
    {
        ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Folder, "Board.exe"), serial + " " + flashFile);
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        Process board = Process.Start(start);
        board.StandardOutput.ReadLine();
        return board;
    }
}
