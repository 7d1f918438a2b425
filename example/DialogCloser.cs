using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Stands in for the user at the screen: every 200 ms it prints and closes the open message boxes
/// and dialogs, so a run without anyone at the display goes on (closing answers Cancel or No).
/// Not started when EXAMPLE_INTERACTIVE is set.
/// </summary>
public static class DialogCloser
{
    private static Timer FTimer;

    /// <summary>Answers an open form instead of closing it, when set.</summary>
    public static Action<Form> Answer;

    public static void Start()
    {
        if (FTimer != null || Environment.GetEnvironmentVariable("EXAMPLE_INTERACTIVE") != null) return;
        FTimer = new Timer { Interval = 200 };
        FTimer.Tick += (s, e) =>
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
            {
                var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string;
                Console.WriteLine($"[{form.Text}] {text}");
                if (Answer != null) Answer(form); else form.Close();
            }
        };
        FTimer.Start();
    }
}
