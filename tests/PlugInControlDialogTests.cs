using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using mach_plugin;
using Xunit;

public class PlugInControlDialogTests
{
    [Fact]
    public void TopLabelShowsTheBoardInformationOrThatItDidNotAnswer()
    {
        Plugin.InitControl(Ui.Profile());
        string flash = Path.GetTempFileName();
        // 2048 zero bytes, so the board's INFO answer reports firmware 2048 bytes.
        File.WriteAllBytes(flash, new byte[2048]);
        Process board = Ui.Board("ABC123", flash);
        string info = null;
        try
        {
            Ui.Drive(Plugin.PlugInControl, dialog => { info = Ui.BoardInfo(dialog); dialog.Close(); });
        }
        finally
        {
            board.Kill();
            // Waiting for exit frees port 7000 before the second run, which must find no board.
            board.WaitForExit();
        }
        Assert.Equal("Serial ABC123 - firmware 2048 bytes", info);

        Ui.Drive(Plugin.PlugInControl, dialog => { info = Ui.BoardInfo(dialog); dialog.Close(); });
        Assert.Equal("Placa nao respondeu.", info);
    }

    [Fact]
    public void FirmwareForThisBoardIsWrittenToItsFlash()
    {
        byte[] firmware = Firmware("ABC123", 3000);
        string flash = Path.GetTempFileName();
        Assert.Equal(new[] { "Sucesso" }, Update(firmware, flash));
        // The flash holds only the payload, because the 32-byte serial header never reaches it.
        Assert.Equal(firmware.Skip(32), File.ReadAllBytes(flash));
    }

    [Fact]
    public void FirmwareForAnotherSerialIsRefusedAndTheFlashKept()
    {
        byte[] old = Encoding.ASCII.GetBytes("firmware antigo");
        string flash = Path.GetTempFileName();
        File.WriteAllBytes(flash, old);
        // The header names XYZ999 while the board is ABC123, so the only message box must be
        // Firmware Recusado.
        Assert.Equal(new[] { "Firmware Recusado" }, Update(Firmware("XYZ999", 3000), flash));
        Assert.Equal(old, File.ReadAllBytes(flash));
    }

    [Fact]
    public void ShortFirmwareFileIsRefusedBeforeAnythingIsSent()
    {
        string file = Path.GetTempFileName();
        // 100 bytes in all: the 32-byte header plus a 68-byte payload.
        File.WriteAllBytes(file, Firmware("ABC123", 100 - 32));
        Plugin.InitControl(Ui.Profile());
        // A plain listener takes the board's port and never answers, so every datagram the plug-in
        // sends can be counted.
        UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 7000));
        listener.Client.ReceiveTimeout = 2000;
        try
        {
            List<string> captions = Ui.Drive(Plugin.PlugInControl, dialog => Click(dialog, file));
            IPEndPoint remetente = null;
            // The dialog's INFO request must be the only datagram, and no other datagram may
            // follow it; the short file gives just an Erro message box.
            Assert.Equal("INFO", Encoding.ASCII.GetString(listener.Receive(ref remetente)));
            Assert.Equal(0, listener.Available);
            Assert.Equal(new[] { "Erro" }, captions);
        }
        finally
        {
            listener.Close();
        }
    }

    /// <summary>ATUALIZAR FIRMWARE with firmware, against the board ABC123 keeping its flash in flash.</summary>
    static List<string> Update(byte[] firmware, string flash)
    {
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, firmware);
        Plugin.InitControl(Ui.Profile());
        Process board = Ui.Board("ABC123", flash);
        try
        {
            return Ui.Drive(Plugin.PlugInControl, dialog => Click(dialog, file));
        }
        finally
        {
            board.Kill();
            board.WaitForExit();
        }
    }

    /// <summary>ATUALIZAR FIRMWARE, picking file in the Open dialog; then the dialog is closed.</summary>
    static void Click(Form dialog, string file)
    {
        // Drive hands every form that is not a message box to this method: first the control
        // dialog, then the Open dialog shown by ATUALIZAR FIRMWARE, which takes the else branch.
        if (dialog is PlugInControlDialog)
        {
            Ui.BoardInfo(dialog);
            Ui.Find<Button>(dialog, "atualizar").PerformClick();
            dialog.Close();
        }
        else
        {
            Ui.Open(dialog, file);
        }
    }

    /// <summary>A .velvevia file: the serial padded with zero bytes to 32, then the payload.</summary>
    static byte[] Firmware(string serial, int payload)
    {
        byte[] firmware = new byte[32 + payload];
        // The ASCII serial starts at offset 0, and the rest of the 32-byte header stays zero, as
        // in the board's own header.
        Encoding.ASCII.GetBytes(serial).CopyTo(firmware, 0);
        for (int i = 32; i < firmware.Length; i++)
        {
            // A pattern from the offset that wraps past 255 (offset 40 gives 280, stored as 24),
            // so misplaced bytes fail the flash comparison.
            firmware[i] = (byte)(i * 7);
        }
        return firmware;
    }
}
