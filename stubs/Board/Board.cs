// Stand-in for the interface board, a device that is not here.
// It answers the plug-in's UDP protocol on 127.0.0.1:7000 and keeps its flash in FLASH_FILE.
// Usage: Board.exe SERIAL FLASH_FILE
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Board
{
    static void Main(string[] args)
    {
        string serial = args[0];
        string flashFile = args[1];
        byte[] flash = File.Exists(flashFile) ? File.ReadAllBytes(flashFile) : new byte[0];
        byte[] header = new byte[32];
        Encoding.ASCII.GetBytes(serial, 0, serial.Length, header, 0);
        bool updating = false;

        UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 7000));
        Console.WriteLine("Board " + serial + " listening on 127.0.0.1:7000");
        while (true)
        {
            IPEndPoint remetente = new IPEndPoint(IPAddress.Any, 0);
            byte[] data = udpClient.Receive(ref remetente);
            string comando = Encoding.ASCII.GetString(data);
            string resposta = null;

            if (comando == "INFO")
                resposta = "Serial " + serial + " - firmware " + flash.Length + " bytes";
            else if (comando == "UPDATE_FW")
                updating = true;
            else if (comando.StartsWith("HDR:") && data.Length == 36)
                resposta = data.Skip(4).SequenceEqual(header) ? "AUTH" : "DENY";
            else if (comando == "ERASE")
            {
                flash = new byte[0];
                resposta = "CLEAR";
            }
            else if (comando == "RESET")
            {
                File.WriteAllBytes(flashFile, flash);
                updating = false;
            }
            else if (updating && data.Length >= 4)
            {
                int inicio = BitConverter.ToInt32(data, 0) * 1024;
                if (inicio + data.Length - 4 > flash.Length)
                    Array.Resize(ref flash, inicio + data.Length - 4);
                Array.Copy(data, 4, flash, inicio, data.Length - 4);
                resposta = "OK";
            }

            if (resposta != null)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(resposta);
                udpClient.Send(bytes, bytes.Length, remetente);
            }
        }
    }
}
