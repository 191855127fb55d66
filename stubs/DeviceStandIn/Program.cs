// Device stand-in (not project code): plays the hands-free unit and its Bluetooth module at the
// far end of a serial line, so that the project's code can run without the hardware. Its state
// comes from a plain text profile and changes with the commands it receives; it prints one line
// for each command it handles.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    internal enum Mode { Normal, Module, Bootloader, Dump }

    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono DeviceStandIn.exe PROFILE PORT");
                return 2;
            }
            var unit = new Unit(File.ReadAllLines(args[0]));
            using (var port = new SerialPort(args[1], 115200) { WriteTimeout = 1000 })
            {
                port.Open();
                Console.WriteLine("ready on " + args[1]);
                unit.Run(port);
            }
            return 0;
        }
    }

    internal class Unit
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly List<string> _moduleLines = new List<string>();
        private readonly List<string> _infoLines = new List<string>();
        private readonly List<byte[]> _busLines = new List<byte[]>();
        private readonly byte[] _flash;
        private int _flashEnd;
        private int _address;
        private Mode _mode = Mode.Normal;
        private SerialPort _port;

        public Unit(IEnumerable<string> profile)
        {
            foreach (var line in profile.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var split = line.IndexOf('=');
                var key = line.Substring(0, split).Trim();
                var value = line.Substring(split + 1).Trim();
                if (key == "module") _moduleLines.Add(value);
                else if (key == "info") _infoLines.Add(value);
                else if (key == "bus") _busLines.Add(value.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray());
                else _values[key] = value;
            }
            _flash = Enumerable.Repeat((byte)0xFF, int.Parse(_values["flashsize"])).ToArray();
        }

        public void Run(SerialPort port)
        {
            _port = port;
            while (true)
            {
                switch (_mode)
                {
                    case Mode.Normal: Normal(ReadUntil('\r', '\n')); break;
                    case Mode.Module: Module(ReadUntil('\r', '\n')); break;
                    case Mode.Bootloader: Bootloader((char)ReadByte()); break;
                    case Mode.Dump: Dump(); break;
                }
            }
        }

        private void Normal(string command)
        {
            if (command.Length < 2 || command[0] != '$')
            {
                Log("ignored " + command);
                return;
            }
            var argument = command.Substring(2);
            switch (command[1])
            {
                case 'V': Reply(command, _values["version"]); break;
                case 'S': Reply(command, string.Join(",", _values["state"], _values["button"], _values["led"], _values["protocol"])); break;
                case 'H': Reply(command, _values["millivolts"] + "," + _values["temperature"]); break;
                case 'C': Reply(command, _values["phone"]); break;
                case 'c': Reply(command, _values["callerid"]); break;
                case 'M': case 'U': Reply(command, string.Empty); break;
                case 'v': Setting(command, "volume", argument); break;
                case 'm': Setting(command, "micgain", argument); break;
                case 'o': Setting(command, "outputgain", argument); break;
                case 'p': Setting(command, "swpreamp", argument); break;
                case 'a': Setting(command, "hwpreamp", argument); break;
                case 'b': Reply(command, _values["config"].PadLeft(6, '0')); break;
                case 'P': Reply(command, string.Empty); _mode = Mode.Module; break;
                case 'N': Reply(command, string.Empty); _mode = Mode.Normal; break;
                case 'B': Reply(command, string.Empty); _mode = Mode.Bootloader; break;
                case 'D': Write("!$D"); _mode = Mode.Dump; break;
                default: Log("unknown " + command); return;
            }
            Log(command + " handled, mode " + _mode);
        }

        private void Setting(string command, string key, string argument)
        {
            if (argument == "?")
            {
                Reply(command, _values[key]);
            }
            else
            {
                _values[key] = argument;
                Reply(command, string.Empty);
            }
        }

        private void Module(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (line == "$N")
            {
                Reply(line, string.Empty);
                _mode = Mode.Normal;
            }
            else if (line == "SET")
            {
                _moduleLines.ForEach(l => Write(l + "\r\n"));
                Write("SET\r\n");
            }
            else if (line == "INFO")
            {
                _infoLines.ForEach(l => Write(l + "\r\n"));
                Write("READY.\r\n");
            }
            else if (line == "RESET")
            {
                Write("READY.\r\n");
            }
            else if (line == "SET BT PAIR *")
            {
                _moduleLines.RemoveAll(l => l.StartsWith("SET BT PAIR "));
            }
            else if (words.Length >= 3 && words[0] == "SET")
            {
                // "SET <group> <name> [value]": the line replaces the one of the same group and
                // name; without a value it only removes it.
                var key = "SET " + words[1] + " " + words[2];
                _moduleLines.RemoveAll(l => l == key || l.StartsWith(key + " "));
                if (words.Length > 3) _moduleLines.Add(line);
            }
            else if (words.Length == 2 && words[0] == "DFU")
            {
                var image = ReadBytes(int.Parse(words[1]));
                Log("DFU received " + image.Length + " bytes, sha1 " + Sha1(image, image.Length));
                return;
            }
            else
            {
                Log("module ignored " + line);
                return;
            }
            Log("module " + line);
        }

        private void Bootloader(char command)
        {
            switch (command)
            {
                case 's': _port.Write(HexBytes(_values["signature"]), 0, 3); break;
                case 'b':
                    var size = int.Parse(_values["blocksize"]);
                    _port.Write(new[] { (byte)'Y', (byte)(size >> 8), (byte)size }, 0, 3);
                    break;
                case 'e':
                    for (var i = 0; i < _flash.Length; i++) _flash[i] = 0xFF;
                    _flashEnd = 0;
                    Write("\r");
                    break;
                case 'A':
                    var address = ReadBytes(2);
                    _address = (address[0] << 8 | address[1]) * 2; // word address
                    Write("\r");
                    break;
                case 'a': Write("Y"); break;
                case 'X': ReadBytes(1); Write("\r"); break;
                case 'B':
                    var load = ReadBytes(3);
                    var data = ReadBytes(load[0] << 8 | load[1]);
                    Buffer.BlockCopy(data, 0, _flash, _address, data.Length);
                    _address += data.Length;
                    _flashEnd = Math.Max(_flashEnd, _address);
                    Write("\r");
                    break;
                case 'g':
                    var read = ReadBytes(3);
                    var length = read[0] << 8 | read[1];
                    _port.Write(_flash, _address, length);
                    _address += length;
                    break;
                case 'E':
                    Write("\r");
                    _mode = Mode.Normal;
                    Log("flash holds " + _flashEnd + " bytes, sha1 " + Sha1(_flash, _flashEnd));
                    break;
                default: Write("?"); Log("bootloader unknown " + (int)command); return;
            }
            Log("bootloader " + command);
        }

        private void Dump()
        {
            foreach (var line in _busLines)
            {
                try
                {
                    _port.Write(line, 0, line.Length);
                    _port.Write(new byte[] { 0x0D }, 0, 1);
                }
                catch (TimeoutException)
                {
                }
                Thread.Sleep(50);
                if (_port.BytesToRead > 0)
                {
                    Normal(ReadUntil('\r'));
                    return;
                }
            }
        }

        private void Reply(string command, string payload)
        {
            Write("!" + command + payload + "\r\n");
        }

        private void Write(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            _port.Write(bytes, 0, bytes.Length);
        }

        private byte ReadByte()
        {
            while (true)
            {
                try
                {
                    return (byte)_port.ReadByte();
                }
                catch (TimeoutException)
                {
                }
            }
        }

        private byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            for (var i = 0; i < count; i++) bytes[i] = ReadByte();
            return bytes;
        }

        private string ReadUntil(params char[] terminators)
        {
            var text = new StringBuilder();
            while (true)
            {
                var c = (char)ReadByte();
                if (!terminators.Contains(c)) text.Append(c);
                else if (text.Length > 0) return text.ToString();
            }
        }

        private static byte[] HexBytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        private static string Sha1(byte[] data, int length)
        {
            using (var sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(data, 0, length)).Replace("-", string.Empty);
            }
        }

        private static void Log(string text)
        {
            Console.WriteLine(text);
        }
    }
}
