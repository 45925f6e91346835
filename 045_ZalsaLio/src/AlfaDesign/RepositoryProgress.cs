using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using AlfaCore;
using ZendeLin.MMRepository;

namespace AlfaDesign
{
  /// <summary>
  /// Modal window that runs one repository operation (find changes, check in, update) and shows
  /// the progress the repository manager reports meanwhile. It closes itself when the operation
  /// ends; ShowDialog then throws what the operation threw, so that the caller shows the error.
  /// </summary>
  public class RepositoryProgress : Form
  {
    private readonly RepositoryManager repoManager;
    private Func<Task> operation;
    private Exception error;
    private readonly Label lblAction;
    private readonly ProgressBar progressBar;

    public RepositoryProgress(RepositoryManager aRepoManager)
    {
      this.repoManager = aRepoManager;

      this.lblAction = new Label();
      this.lblAction.Dock = DockStyle.Top;
      this.lblAction.Height = 40;
      this.lblAction.AutoEllipsis = true;
      this.lblAction.TextAlign = ContentAlignment.MiddleLeft;
      this.progressBar = new ProgressBar();
      this.progressBar.Dock = DockStyle.Top;
      this.progressBar.Minimum = 0;
      this.progressBar.Maximum = 100;
      // No step reported yet: the bar runs as a marquee until the first percentage arrives.
      this.progressBar.Style = ProgressBarStyle.Marquee;

      this.Padding = new Padding(12);
      this.ClientSize = new Size(520, 100);
      this.Controls.Add(this.progressBar);
      this.Controls.Add(this.lblAction);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.ControlBox = false;
      this.MinimizeBox = false;
      this.MaximizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;

      this.repoManager.ProgressChanged += this.OnProgressChanged;
      this.repoManager.Progress += this.OnProgress;
    }

    /// <summary>
    /// The operation to run once the window shows, and the window's caption.
    /// </summary>
    public void Init(Func<Task> anOperation, string aTitle)
    {
      this.operation = anOperation;
      this.Text = aTitle;
      this.lblAction.Text = aTitle;
    }

    /// <summary>
    /// Shows the window until the operation has ended; rethrows the operation's exception.
    /// </summary>
    public new DialogResult ShowDialog(IWin32Window anOwner)
    {
      this.error = null;
      DialogResult result = base.ShowDialog(anOwner);
      if (this.error != null)
        ExceptionDispatchInfo.Capture(this.error).Throw();
      return result;
    }

    protected override async void OnShown(EventArgs e)
    {
      base.OnShown(e);
      try
      {
        if (this.operation != null)
          await this.operation();
        this.DialogResult = DialogResult.OK;
      }
      catch (Exception ex)
      {
        this.error = ex;
        this.DialogResult = DialogResult.Abort;
      }
      this.Close();
    }

    private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      this.ShowProgress(string.IsNullOrEmpty(e.Path) ? e.Action : e.Action + " " + e.Path, e.Progress);
    }

    private void OnProgress(object sender, ProgressEventArgs e)
    {
      this.ShowProgress(e.Progress, -1);
    }

    /// <summary>
    /// The manager reports from the operation's thread; the window is updated on its own.
    /// A negative percentage leaves the bar as it is.
    /// </summary>
    private void ShowProgress(string aText, int aPercent)
    {
      if (this.IsDisposed || !this.IsHandleCreated)
        return;
      if (this.InvokeRequired)
      {
        this.BeginInvoke(new Action<string, int>(this.ShowProgress), aText, aPercent);
        return;
      }
      this.lblAction.Text = aText;
      if (aPercent >= 0)
      {
        this.progressBar.Style = ProgressBarStyle.Continuous;
        this.progressBar.Value = Math.Min(100, aPercent);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.repoManager.ProgressChanged -= this.OnProgressChanged;
        this.repoManager.Progress -= this.OnProgress;
      }
      base.Dispose(disposing);
    }
  }
}
