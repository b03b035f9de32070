/*
 * Lets the user see an interface board's answer to an info query and send a firmware file to it
 * over UDP port 7000. The constructor fills the address box from MachGlobals.Config when that is
 * set. It then starts a background worker that sends INFO to that address and shows the reply. The
 * update button runs the whole update on the UI thread as a fixed sequence: UPDATE_FW, a header
 * check sent with HDR:, ERASE, numbered data packets each acknowledged with OK, then RESET.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;

namespace mach_plugin
{
    /// <summary>
    /// This is the control screen for this plugin.  
    /// It holds the IP address of the interface board, shows 
    /// the board information and updates the board firmware.
    /// </summary>
    public partial class PlugInControlDialog : Form
    {
        Button OKButton;
        Button CancelButton;
        Label label1;
        /// <summary>
        /// Public, so code outside the form can read or set the address. Both the info query and
        /// the update parse this text with IPAddress.Parse, which throws on malformed text.
        /// </summary>
        public TextBox Address;
        PictureBox pictureBox1;
        /// <summary>
        /// Disabled while an update runs. It is re-enabled both on the normal cleanup path and in
        /// the catch block.
        /// </summary>
        Button atualizar;
        /// <summary>
        /// Hidden except during an update. It climbs from 0 through 5, 8 and 10, then moves across
        /// 10 to 99 as data is sent, and reaches 100 only on success.
        /// </summary>
        ProgressBar progressBar1;
        Label statusLabel;
        Label lblSysInfo;
        BackgroundWorker bgWorkerInfo;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Constructor
        /// </summary>
        public PlugInControlDialog()
        {
            InitializeComponent();
            // When MachGlobals.Config is null, the default address set in InitializeComponent
            // stays in the box.
            if (MachGlobals.Config != null) this.Address.Text = MachGlobals.Config.dev_ip_address;

            // Built here rather than in InitializeComponent. It sits at (12, 8), just above the
            // picture box at (12, 24), and shows a waiting message until the background query
            // finishes.
            this.lblSysInfo = new System.Windows.Forms.Label();
            this.lblSysInfo.AutoSize = true;
            this.lblSysInfo.Location = new System.Drawing.Point(12, 8);
            this.lblSysInfo.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lblSysInfo.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblSysInfo.Name = "lblSysInfo";
            this.lblSysInfo.Size = new System.Drawing.Size(250, 13);
            this.lblSysInfo.Text = "Lendo informacoes da placa...";
            this.Controls.Add(this.lblSysInfo);

            this.bgWorkerInfo = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerInfo.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerInfo_DoWork);
            this.bgWorkerInfo.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorkerInfo_RunWorkerCompleted);
            // Passes the address text as the worker argument, so the worker thread never touches
            // the TextBox. The query starts during construction, before the dialog is shown.
            this.bgWorkerInfo.RunWorkerAsync(this.Address.Text);
        
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs on a thread-pool thread. It sends the ASCII command INFO to port 7000, waits up to
        /// 2000 ms for one datagram, and decodes that datagram as ASCII to form the result. Any
        /// exception inside the try block, such as an unparsable address or a receive timeout, is
        /// replaced by a fixed no-reply message, so those errors still yield a string result.
        /// </summary>
        private void bgWorkerInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Net.Sockets.UdpClient udpClient = new System.Net.Sockets.UdpClient();
            try
            {
                udpClient.Client.ReceiveTimeout = 2000;
                System.Net.IPEndPoint destino = new System.Net.IPEndPoint(System.Net.IPAddress.Parse((string)e.Argument), 7000);
                // Receive overwrites this with the endpoint the reply actually came from.
                System.Net.IPEndPoint endpointRemoto = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);

                byte[] infoCmd = System.Text.Encoding.ASCII.GetBytes("INFO");
                udpClient.Send(infoCmd, infoCmd.Length, destino);
                byte[] data = udpClient.Receive(ref endpointRemoto);
                e.Result = System.Text.Encoding.ASCII.GetString(data);
            }
            catch (Exception)
            {
                e.Result = "Placa nao respondeu.";
            }
            finally
            {
                // Closing in finally releases the socket on both the reply path and the fallback
                // path.
                udpClient.Close();
            }
        }

        /// <summary>
        /// BackgroundWorker raises this event through the synchronization context captured by
        /// RunWorkerAsync. WinForms installs that context once a control exists, so the label is
        /// updated on the UI thread.
        /// </summary>
        private void bgWorkerInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                this.lblSysInfo.Text = (string)e.Result;
            }
        }

        /// <summary>
        /// Lays out the address box, buttons, picture and hidden progress bar on a 510 × 198 client
        /// area. The Cancel button closes the dialog through its DialogResult property and has no
        /// Click handler. Pressing Enter triggers OKButton because it is the AcceptButton.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlugInControlDialog));
            this.OKButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.Address = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.atualizar = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.statusLabel = new System.Windows.Forms.Label();

            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();

            // OKButton
            this.OKButton.Location = new System.Drawing.Point(406, 77);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(88, 23); 
            this.OKButton.TabIndex = 0;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);

            // CancelButton
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Location = new System.Drawing.Point(255, 77);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(98, 23);
            this.CancelButton.TabIndex = 1;
            this.CancelButton.Text = "Cancelar";
            this.CancelButton.UseVisualStyleBackColor = true;

            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(252, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(135, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Endereço IP (INTERFACE)";

            // Address
            this.Address.Location = new System.Drawing.Point(255, 51);
            this.Address.Name = "Address";
            this.Address.Size = new System.Drawing.Size(239, 20);
            this.Address.TabIndex = 3;
            this.Address.Text = "192.168.0.10";
            this.Address.TextChanged += new System.EventHandler(this.Address_TextChanged);

            // pictureBox1
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 24);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(200, 131);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);

            // atualizar
            this.atualizar.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.atualizar.Location = new System.Drawing.Point(12, 163);
            this.atualizar.Name = "atualizar";
            this.atualizar.Size = new System.Drawing.Size(134, 23);
            this.atualizar.TabIndex = 5;
            this.atualizar.Text = "ATUALIZAR FIRMWARE";
            this.atualizar.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.atualizar.UseVisualStyleBackColor = true;
            this.atualizar.Click += new System.EventHandler(this.atualizar_Click);

            // progressBar1
            this.progressBar1.Location = new System.Drawing.Point(152, 163);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(342, 23);
            this.progressBar1.TabIndex = 6;
            this.progressBar1.Visible = false;

            // statusLabel
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(149, 147);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(0, 13);
            this.statusLabel.TabIndex = 7;
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;

            // PlugInControlDialog
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(510, 198);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.atualizar);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.Address);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.OKButton);
            this.MinimizeBox = false;
            this.Name = "PlugInControlDialog";
            this.Text = "DALTAREX Configuração";

            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Setting DialogResult before Close makes ShowDialog return OK to the caller.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void ChangeLicenseB_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Abort;
            this.Close();
        }

        private void Address_TextChanged(object sender, EventArgs e)
        {

        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs the whole firmware update synchronously on the UI thread. Application.DoEvents
        /// after each status change lets the label and progress bar repaint while Send and Receive
        /// block. Every branch that finishes without an exception falls through to the shared
        /// cleanup at the end of the try block. An exception anywhere lands in the catch below:
        /// from IPAddress.Parse, from reading the file, or from the ERASE reply timing out.
        /// </summary>
        private void atualizar_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "Firmware Seguro Velvevia (*.velvevia)|*.velvevia";
            ofd.Title = "Selecione o firmware para atualizacao";

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Net.Sockets.UdpClient udpClient = null;
                try
                {
                    atualizar.Enabled = false;
                    progressBar1.Value = 0;
                    progressBar1.Visible = true;
                    statusLabel.Text = "Preparando arquivo seguro...";
                    System.Windows.Forms.Application.DoEvents();

                    // Reads the whole file into memory. The first 32 bytes travel only in the
                    // header packet, and the rest is sent as numbered data packets.
                    byte[] fileBytes = System.IO.File.ReadAllBytes(ofd.FileName);
                    // Rejects short files before any packet is sent. A length of at least 1056
                    // also guarantees that the 32-byte header copy below has enough source bytes.
                    if (fileBytes.Length < 1056)
                    {
                        System.Windows.Forms.MessageBox.Show("Arquivo .velvevia invalido", "Erro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    }
                    else
                    {
                        byte[] data = null;
                        string resposta = null;

                        // One socket serves every step, so the board's replies come back to the
                        // same local port the commands left from.
                        udpClient = new System.Net.Sockets.UdpClient();
                        udpClient.Client.ReceiveTimeout = 2000;
                        System.Net.IPEndPoint destino = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(this.Address.Text), 7000);
                        System.Net.IPEndPoint endpointRemoto = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);

                        statusLabel.Text = "Reiniciando placa (Aguardando link de rede)...";
                        progressBar1.Value = 5;
                        System.Windows.Forms.Application.DoEvents();

                        byte[] updateCmd = System.Text.Encoding.ASCII.GetBytes("UPDATE_FW");
                        // UPDATE_FW is sent without waiting for a reply. The loop below then waits
                        // 60 × 100 ms, about 6 seconds, and pumps messages every 100 ms instead of
                        // sleeping once, so the window stays responsive while the board restarts.
                        udpClient.Send(updateCmd, updateCmd.Length, destino);

                        for (int i = 0; i < 60; i++) { System.Threading.Thread.Sleep(100); System.Windows.Forms.Application.DoEvents(); }

                        statusLabel.Text = "Verificando identidade da placa...";
                        progressBar1.Value = 8;
                        System.Windows.Forms.Application.DoEvents();

                        // The header packet is 36 bytes: the 4 ASCII bytes of HDR: followed by the
                        // first 32 bytes of the file.
                        byte[] headerPacket = new byte[36];
                        byte[] prefix = System.Text.Encoding.ASCII.GetBytes("HDR:");
                        Array.Copy(prefix, 0, headerPacket, 0, prefix.Length);
                        Array.Copy(fileBytes, 0, headerPacket, prefix.Length, 32);

                        udpClient.Client.ReceiveTimeout = 3000;
                        resposta = "";
                        // Tries up to 3 times with a 3000 ms timeout each, about 9 seconds at
                        // most. A timed-out receive throws SocketException, which is swallowed so
                        // the loop can retry. The loop stops as soon as any non-empty reply
                        // arrives.
                        for (int tentativas = 0; tentativas < 3 && resposta == ""; tentativas++)
                        {
                            try
                            {
                                udpClient.Send(headerPacket, headerPacket.Length, destino);
                                data = udpClient.Receive(ref endpointRemoto);
                                resposta = System.Text.Encoding.ASCII.GetString(data);
                            }
                            catch (System.Net.Sockets.SocketException)
                            {
                                /* Ignora timeouts individuais durante pings curtos */
                            }
                        }

                        // DENY means the board refused the header. RESET is then sent without
                        // waiting for a reply, and ERASE is never sent on this branch. Any reply
                        // other than DENY or AUTH, including no reply after three tries, takes the
                        // no-response branch.
                        if (resposta == "DENY")
                        {
                            byte[] resetPacket = System.Text.Encoding.ASCII.GetBytes("RESET");
                            udpClient.Send(resetPacket, resetPacket.Length, destino);
                            statusLabel.Text = "Firmware recusado.";
                            System.Windows.Forms.MessageBox.Show("Este firmware nao pertence a esta placa.\n\nO numero de serie do arquivo nao confere com o da controladora.\nNada foi apagado: a maquina volta a operar normalmente.", "Firmware Recusado", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        }
                        else if (resposta != "AUTH")
                        {
                            statusLabel.Text = "Sem resposta da placa.";
                            System.Windows.Forms.MessageBox.Show("A placa nao respondeu a verificacao de identidade.\nVerifique o cabo de rede.", "Erro OTA", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        }
                        else
                        {
                            statusLabel.Text = "Apagando memoria Flash (Aguarde)...";
                            progressBar1.Value = 10;
                            System.Windows.Forms.Application.DoEvents();

                            // Erasing gets a longer 6000 ms timeout and a single receive with no
                            // retry. A timeout here throws out to the outer catch, which reports a
                            // network failure.
                            udpClient.Client.ReceiveTimeout = 6000;
                            byte[] cmdErase = System.Text.Encoding.ASCII.GetBytes("ERASE");
                            udpClient.Send(cmdErase, cmdErase.Length, destino);

                            data = udpClient.Receive(ref endpointRemoto);
                            resposta = System.Text.Encoding.ASCII.GetString(data);

                            if (resposta != "CLEAR")
                            {
                                statusLabel.Text = "Erro ao apagar memoria.";
                                System.Windows.Forms.MessageBox.Show("A placa nao respondeu ao comando de limpeza.", "Erro OTA", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                            }
                            else
                            {
                                statusLabel.Text = "Gravando firmware...";
                                System.Windows.Forms.Application.DoEvents();

                                // Back to 2000 ms for each data packet's acknowledgement.
                                udpClient.Client.ReceiveTimeout = 2000;
                                int bytesEnviados = 0;

                                // Entramos no loop pulando as 32 primeiras posições do cabeçalho
                                int payloadOffset = 32;

                                // E terminando exatamente no fim do arquivo
                                int limiteBytes = fileBytes.Length - payloadOffset;

                                // Worked example for a 2080-byte file: limiteBytes is 2048, so two
                                // packets go out. Sequence 0 carries file bytes 32..1055 and
                                // sequence 1 carries 1056..2079. When the payload is not a
                                // multiple of 1024, the last packet is shorter.
                                int chunkSize = 1024;
                                int pacote = 0;
                                bool falhaGravacao = false;

                                while (bytesEnviados < limiteBytes)
                                {
                                    int bytesRestantes = limiteBytes - bytesEnviados;
                                    int bytesParaEnviar = Math.Min(bytesRestantes, chunkSize);

                                    // Each packet is a 4-byte sequence number followed by up to
                                    // 1024 payload bytes. BitConverter writes the int in the
                                    // host's byte order.
                                    byte[] packet = new byte[bytesParaEnviar + 4];
                                    byte[] seqBytes = BitConverter.GetBytes(pacote);
                                    Array.Copy(seqBytes, 0, packet, 0, 4);

                                    // Trata com o Deslocamento (+ payloadOffset) de forma adequada.
                                    Array.Copy(fileBytes, bytesEnviados + payloadOffset, packet, 4, bytesParaEnviar);

                                    bool devolvido = false;
                                    // Makes up to 4 attempts per packet, each with the same
                                    // sequence number. A timeout is swallowed, and a reply other
                                    // than OK also counts as a failed attempt.
                                    for (int tentativas = 0; tentativas < 4 && !devolvido; tentativas++)
                                    {
                                        try
                                        {
                                            udpClient.Send(packet, packet.Length, destino);
                                            data = udpClient.Receive(ref endpointRemoto);
                                            resposta = System.Text.Encoding.ASCII.GetString(data);
                                            if (resposta == "OK") devolvido = true;
                                        }
                                        catch (System.Net.Sockets.SocketException) {
                                            // Ignora o timeout do pacote específico
                                        }
                                    }

                                    // After 4 failed attempts the update stops. falhaGravacao
                                    // keeps RESET from being sent, and control falls through to
                                    // the shared cleanup.
                                    if (!devolvido) {
                                        statusLabel.Text = "Erro durante a gravacao.";
                                        System.Windows.Forms.MessageBox.Show("A placa parou de responder durante a gravacao.", "Erro OTA", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                        falhaGravacao = true;
                                        break;
                                    }

                                    bytesEnviados = bytesEnviados + bytesParaEnviar;
                                    pacote++;

                                    // Maps the bytes sent onto 10..99. With limiteBytes 2048,
                                    // after the first 1024 bytes the result is 1024/2048 × 89 =
                                    // 44.5, truncated to 44, plus 10 gives 54. After the last
                                    // packet the value is 99.
                                    int percentualGravacao = (int)(((float)bytesEnviados / limiteBytes) * 89.0) + 10;
                                    progressBar1.Value = percentualGravacao;
                                    System.Windows.Forms.Application.DoEvents();
                                }

                                if (!falhaGravacao)
                                {
                                    statusLabel.Text = "Concluido! Reiniciando maquina...";
                                    progressBar1.Value = 100;
                                    System.Windows.Forms.Application.DoEvents();

                                    // RESET after the last acknowledged packet is sent without
                                    // waiting for a reply.
                                    byte[] finalCmd = System.Text.Encoding.ASCII.GetBytes("RESET");
                                    udpClient.Send(finalCmd, finalCmd.Length, destino);

                                    System.Windows.Forms.MessageBox.Show("Firmware atualizado com sucesso! A maquina esta reiniciando.", "Sucesso", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                                }
                            }
                        }
                    }

                    // Shared cleanup for every path that did not throw: the short-file rejection,
                    // DENY, no reply, erase failure, write failure and success.
                    statusLabel.Text = "";
                    progressBar1.Visible = false;
                    progressBar1.Value = 0;
                    atualizar.Enabled = true;
                }
                catch (Exception ex)
                {
                    // The bar is hidden but its value is left as it was. The next update sets it
                    // back to 0 before showing it again.
                    statusLabel.Text = "Falha de rede.";
                    progressBar1.Visible = false;
                    System.Windows.Forms.MessageBox.Show("Erro de Conexao: Verifique o cabo de rede.\n" + ex.Message, "Erro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    atualizar.Enabled = true;
                }
                finally
                {
                    // udpClient is still null when the file check failed or when an exception came
                    // before the socket was created, hence the null check.
                    if (udpClient != null) udpClient.Close();
                }
            }
        }
    }
}
