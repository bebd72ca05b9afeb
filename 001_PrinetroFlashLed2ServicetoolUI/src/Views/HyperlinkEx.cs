/*
 * Opens a hyperlink's target in the system's default handler after the normal click handling has
 * run.
 */
using System;
using System.Diagnostics;
using System.Windows.Documents;

namespace Prinetro.FlashLed2.Servicetool.UI.Views;

public class HyperlinkEx : Hyperlink
{
    protected override void OnClick()
    {
        base.OnClick();
        try
        {
            new Process
            {
                // UseShellExecute lets the OS choose the application for the URI; any failure is
                // ignored.
                StartInfo = new ProcessStartInfo(NavigateUri.AbsoluteUri)
                {
                    UseShellExecute = true
                }
            }.Start();
        }
        catch (Exception)
        {
        }
    }
}
