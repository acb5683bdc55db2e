/*
 * Asks the user, in a fixed-size modal dialog, whether to load the core dump held by the PLC or to
 * create a new one. The three buttons carry the standard DialogResult values Yes, No and Cancel.
 * The static ShowDialog maps those values to the dialog's own Result enum and disposes the form
 * afterwards.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Asks whether to load the core dump that the PLC holds or to create a new one.
    /// </summary>
    internal class CoreDumpCreationDialog : Form
    {
        internal enum Result { LoadExisting, CreateNew, Cancel }

        private CoreDumpCreationDialog(string text)
        {
            Text = Strings.CreateCoreDump_Name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 150);

            Label message = new Label { Text = text, Location = new Point(12, 12), Size = new Size(396, 90) };
            // The button texts are fixed English, while the title comes from Strings.
            Button loadExisting = new Button { Text = "Load existing", DialogResult = DialogResult.Yes, Location = new Point(90, 112), Size = new Size(100, 26) };
            Button createNew = new Button { Text = "Create new", DialogResult = DialogResult.No, Location = new Point(198, 112), Size = new Size(100, 26) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(306, 112), Size = new Size(100, 26) };
            Controls.AddRange(new Control[] { message, loadExisting, createNew, cancel });
            // Enter chooses Load existing and Escape chooses Cancel.
            AcceptButton = loadExisting;
            CancelButton = cancel;
        }

        /// <summary>
        /// Shows the dialog modally; closing it counts as Cancel.
        /// </summary>
        internal static Result ShowDialog(IWin32Window owner, string text)
        {
            // The using block disposes the form and its controls once the choice is known.
            using (CoreDumpCreationDialog dialog = new CoreDumpCreationDialog(text))
            {
                switch (dialog.ShowDialog(owner))
                {
                    case DialogResult.Yes:
                        return Result.LoadExisting;
                    case DialogResult.No:
                        return Result.CreateNew;
                    // Cancel and any other result, such as closing the window by its title bar,
                    // map to Result.Cancel.
                    default:
                        return Result.Cancel;
                }
            }
        }
    }
}
