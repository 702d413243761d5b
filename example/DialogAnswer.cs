// Answers the next dialog shown on this thread as a user would, so that the example run under
// xvfb (and the tests, which compile this file too) goes on by itself: after a pause it clicks the
// button whose text is the answer or, in a file dialog, types the answer as the file name and
// accepts. It notes the dialog's title and buttons.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

static class DialogAnswer
{
    public static string Seen;

    public static void Next(string answer, int pause)
    {
        Timer timer = new Timer { Interval = pause };
        timer.Tick += (sender, e) =>
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
            if (form == null)
                return;
            timer.Dispose();
            List<Control> controls = All(form).ToList();
            List<Button> buttons = controls.OfType<Button>().ToList();
            Seen = "\"" + form.Text + "\" " + string.Join(" ", buttons.Select(b => "[" + b.Text.Replace("&", "") + "]"));
            Button button = buttons.FirstOrDefault(b => b.Text.Replace("&", "") == answer);
            if (button != null)
                button.PerformClick();
            else
            {
                controls.OfType<ComboBox>().Last(c => c.GetType() == typeof(ComboBox)).Text = answer;
                form.AcceptButton.PerformClick();
            }
        };
        timer.Start();
    }

    static IEnumerable<Control> All(Control parent)
    {
        foreach (Control child in parent.Controls)
            foreach (Control c in new[] { child }.Concat(All(child)))
                yield return c;
    }
}
