/*
 * Shows a borderless, centered splash form as the application's first main form, then swaps in the
 * real main form once the splash closes, either after a timer (3000 ms by default) or through
 * CloseSplashForm.
 */
using System;
using System.Windows.Forms;


namespace BellaTra
{
  public class AlfaSplashApplicationContext : ApplicationContext
  {
    private Timer appTimer;

    private Form appMainForm;

    private Form appSplashForm;


    public AlfaSplashApplicationContext(Form aMainForm, Form aSplashForm) :
      this(aMainForm,aSplashForm,3000)  // wait for 3 secs
    { }

    public AlfaSplashApplicationContext(Form aMainForm, Form aSplashForm, int timeout)
      : base(aSplashForm)
    {
      appMainForm = aMainForm;
      appSplashForm = aSplashForm;
      appSplashForm.ShowInTaskbar = false;
      appSplashForm.FormBorderStyle = FormBorderStyle.None;
      appSplashForm.StartPosition = FormStartPosition.CenterScreen;
      // With a timeout of zero or less no timer is made, so the splash stays until CloseSplashForm
      // is called.
      if (timeout > 0)
      {
        appTimer = new Timer();
        appTimer.Interval = timeout;
        appTimer.Tick += OnAppTimerEvent;
        appTimer.Start();
      }
    }

    private void OnAppTimerEvent(object sender, EventArgs e)
    {
      CloseSplashForm();
    }

    public void CloseSplashForm()
    {
      // After the swap, MainForm is the real form, so later calls do nothing.
      if (this.MainForm != appMainForm)
      {
        appTimer?.Stop();
        this.MainForm.Close();
      }
    }

    protected override void OnMainFormClosed(object sender, EventArgs e)
    {
      // The base handler ends the message loop, so it runs only when the real main form closes.
      if (this.MainForm == appMainForm)
      {
        // if the main form is closed, close down the application
        base.OnMainFormClosed(sender, e);
      }
      else
      {
        // otherwise, show the main form
        appTimer?.Dispose();
        this.MainForm = appMainForm;
        this.MainForm.Show();
      }
    }
  }

}
