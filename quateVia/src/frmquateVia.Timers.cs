/*
 * Two timer handlers keep the form in step with shared flags and the bridge server. The status
 * tick shows or hides the window from showform, applies a one-shot resetui, refreshes the counters
 * and the per-connection text, exits after a run of hidden, client-less ticks, and calls
 * TickReconnect. The health tick sends every active series to clients and can follow it in the
 * dataset combo. It also loads the first dataset when none is loaded, and reports whether the
 * bridge is listening. SendDone is raised when an asynchronous line send completes.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using RentaVex;
using System.Windows.Forms;
using nsoftware.IPWorks;
using NJsonSchema;
using RentaVex.Types;
using GaldaLin.Types;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;

namespace quateVia
{
    public partial class frmquateVia : Form
    {
        private void tmrStatus_Tick(object sender, EventArgs e)
        {
            //Control when this window is shown
            if (showform == true)
            {
                // The window is shown only on a change of state, so it is not re-shown and
                // re-activated on every tick, which would keep pulling focus.
                if (this.Visible == false)
                {
                    this.ShowInTaskbar = true;
                    this.Show();
                    this.WindowState = FormWindowState.Normal;
                    // Opacity is set back to 1 because the hide branch sets it to 0.
                    this.Opacity = 1;
                    this.Activate();  // Will set focus to this form.
                }
            }
            else
            {
                if (this.Visible == true)
                {
                    this.Opacity = 0;
                    this.ShowInTaskbar = false;
                    this.Hide();
                }
            }

            if (resetui == true)
            {
                // The flag is cleared before resizing, so one request resets the layout just once.
                resetui = false;

                //Reset UI
                this.Top = 0;
                this.Left = 0;
                this.Height = 500;
                this.Width = 800;
            }

            labInputCount.Text = "Create:" + createcount.ToString() + ", Modified:" + modcount.ToString() + ", Delete:" + deletecount.ToString();


            // Any connection, even one not yet connected, resets the idle counter; the label is
            // rebuilt from empty on each tick.
            if (ipRISBridge.Connections.Count > 0)
            {
                idlecount = 0;
                labBridgeOutputStatus.Text = "";
                foreach (Connection conn in ipRISBridge.Connections.Values)
                {
                    if (conn.Connected == true)
                    {
                        try
                        {
                            // Failures while reading a connection's properties are swallowed, so
                            // one bad connection does not stop the tick or the rest of the list.
                            labBridgeOutputStatus.Text = labBridgeOutputStatus.Text + "\r\n" + "Out: " + conn.RemoteHost + " Accept: " + conn.AcceptData.ToString() + " BytesSent: " + conn.BytesSent.ToString();
                        }
                        catch { }
                    }
                }
            }
            else
            {
                // Idle ticks are counted only while the form is hidden and has no connections; the
                // exit fires on the 31st tick in a row, since any connection resets the count.
                if (!this.Visible)
                {
                    idlecount++;
                    if (idlecount > 30)
                    {
                        //Safety close if not being monitored
                        Application.Exit();
                    }
                }
            }
            // Reconnection is attempted on every tick, whatever the visibility or connection
            // state.
            risConnection.TickReconnect();

        }

        /// <summary>
        /// Because this is async void, the awaited sends run inside the try so their exceptions are
        /// caught and not raised on the UI thread.
        /// </summary>
        private async void tmrHealth_Tick(object sender, EventArgs e)
        {
            if (TrackClientDataSet != null)
            {
                try
                {
                    (string,Series)[] seriestable = TrackClientDataSet.All<Series>().ToArray(); ;

                    if (seriestable != null && seriestable.Count() > 0)
                    {
                        foreach ((string,Series) resultdata in seriestable)
                        {
                            if (resultdata.Item2.Active == true)
                            {
                                // Every active series is broadcast with the "*SERIES=" prefix on
                                // each health tick, not only when it changes.
                                await SendObjectToClientsAsync(resultdata.Item2, "*SERIES=");
                                if (ckAutoSelectSeries.Checked)
                                {
                                    // The selection handler runs only when the active series name
                                    // differs from the combo text, so the dataset is not reloaded
                                    // on each tick.
                                    if (resultdata.Item2.Name != cmbDataSets.Text)
                                    {
                                        //Current dataset changed
                                        cmbDataSets.Text = resultdata.Item2.Name;
                                        cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // If no timing dataset is loaded, the first combo item is selected through the same
            // handler a user selection would use.
            if (TimingClientDataSet == null)
            {
                if (cmbDataSets.Items.Count > 0)
                {
                    cmbDataSets.Text = cmbDataSets.GetItemText(cmbDataSets.Items[0]);
                    cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                }
            }


            if (ipRISBridge.Listening == true )
            {
                labBridgeServerStatus.Text = "daltetix RIS Bridge Listening" + " (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ") " + ipRISBridge.Connections.Count.ToString() + " connections. ";
            }
            else
            {
                labBridgeServerStatus.Text = "daltetix RIS Bridge Closed" + " (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ") " + ipRISBridge.Connections.Count.ToString() + " connections. ";
            }
        }



        private void ipRISBridge_SendLineCompleted(object sender, IpdaemonAsyncCompletedEventArgs e)
        {
            // SendDone records that the asynchronous line send has finished.
            SendDone = true;
        }


        private void btnConnectRIS_Click(object sender, EventArgs e)
        {

        }



        private void lstData_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer's components container is disposed here before the base form
            // cleanup.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
