// ЗАГЛУШКА ЖЕЗЛА (stand-in), не настоящее устройство. Читает кадры LBUS со stdin и отвечает на
// stdout; память жезла хранится в файле-образе: 256 байт EEPROM, затем 65536 байт адресного
// пространства I2C (0x0000-0x7FFF память событий, 0x8000-0x80FF регистры часов). Часы не идут.
// Запуск через stubs/wand.sh, который делает из stdin/stdout последовательный порт (pty).
using System;
using System.IO;
using System.Linq;

namespace WandStub
{
    internal static class Program
    {
        #region Поля

        private const int EepromSize = 256;
        private const int ClockOffset = EepromSize + 0x8000;

        private static string _path;
        private static byte[] _image;
        private static Stream _in;
        private static Stream _out;

        #endregion


        #region Образ памяти

        private static byte Bcd(int v)
        {
            return (byte)(v / 10 << 4 | v % 10);
        }

        /// <summary>
        /// Новый жезл: дата установки и часы - текущее время, номер 1, указатель 0, память 4096 байт.
        /// </summary>
        private static byte[] NewImage()
        {
            DateTime now = DateTime.Now;
            byte[] image = new byte[EepromSize + 0x10000];
            new byte[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, 1, 0, 0, 16 }.CopyTo(image, 0);
            new byte[] { 0, Bcd(now.Millisecond / 10), Bcd(now.Second), Bcd(now.Minute), Bcd(now.Hour),
                (byte)(now.Year % 4 << 6 | Bcd(now.Day)), (byte)((int)now.DayOfWeek << 5 | Bcd(now.Month)) }.CopyTo(image, ClockOffset);
            return image;
        }

        #endregion


        #region Обмен

        private static byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int b = _in.ReadByte();
                if (b < 0) Environment.Exit(0);
                data[i] = (byte)b;
            }
            return data;
        }

        private static void Answer(byte[] data)
        {
            _out.Write(data, 0, data.Length);
            _out.Flush();
        }

        private static byte Xor(byte[] data)
        {
            return data.Aggregate((byte)0, (x, b) => (byte)(x ^ b));
        }

        /// <summary>
        /// Чтение: count байт начиная с адреса (с переносом через конец области), затем их XOR.
        /// </summary>
        private static void Read(int offset, int size, int address, int count)
        {
            byte[] data = Enumerable.Range(0, count).Select(i => _image[offset + (address + i) % size]).ToArray();
            Answer(data.Concat(new[] { Xor(data) }).ToArray());
        }

        /// <summary>
        /// Запись: данные сразу сохраняются в образ, ответ - XOR данных.
        /// </summary>
        private static void Write(int offset, int size, int address, byte[] data)
        {
            for (int i = 0; i < data.Length; i++) _image[offset + (address + i) % size] = data[i];
            File.WriteAllBytes(_path, _image);
            Answer(new[] { Xor(data) });
        }

        #endregion


        private static void Main(string[] args)
        {
            _path = args[0];
            if (!File.Exists(_path)) File.WriteAllBytes(_path, NewImage());
            _image = File.ReadAllBytes(_path);
            _in = Console.OpenStandardInput();
            _out = Console.OpenStandardOutput();

            while (true)
            {
                // Кадр начинается с 0x80 и команды; заголовок кончается XOR своих байт.
                if (ReadBytes(1)[0] != 0x80) continue;
                byte cmd = ReadBytes(1)[0];
                int rest = cmd == 0xA0 ? 1 : cmd == 0xA2 || cmd == 0xAA ? 3 : cmd == 0xA4 || cmd == 0xAC ? 4 : -1;
                if (rest < 0) continue;
                byte[] header = new byte[] { 0x80, cmd }.Concat(ReadBytes(rest)).ToArray();
                byte[] data = cmd == 0xAA || cmd == 0xAC ? ReadBytes(header[header.Length - 2]) : null;
                if (Xor(header) != 0) continue;

                switch (cmd)
                {
                    case 0xA0: Answer(new byte[] { 0x20 }); break;
                    case 0xA2: Read(0, EepromSize, header[2], header[3]); break;
                    case 0xAA: Write(0, EepromSize, header[2], data); break;
                    case 0xA4: Read(EepromSize, 0x10000, header[2] | header[3] << 8, header[4]); break;
                    case 0xAC: Write(EepromSize, 0x10000, header[2] | header[3] << 8, data); break;
                }
            }
        }
    }
}
