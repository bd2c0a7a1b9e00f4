/*
 * Builds LBUS commands, sends them through a SendDelegate and checks the replies. Every command
 * starts with 0x80 and a command byte. Read commands end with an XOR checksum of the whole frame.
 * Write commands checksum only their header and send the data after it. A reply is accepted only
 * with the expected length and checksum, and a null result means the exchange failed. Writes can
 * confirm themselves by reading the same range back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WalkMateNumber
{
    #region Шина LBUS

    internal static class LBUSOperations
    {
        /// <summary>
        /// Appends the XOR of all bytes, so the XOR of the whole result is 0, which XorCSValid
        /// tests.
        /// </summary>
        internal static byte[] AddXorCS(byte[] data)
        {
            byte[] newdata = new byte[data.Length + 1];
            data.CopyTo(newdata, 0);
            newdata[newdata.Length - 1] = XorCS(data);
            return newdata;
        }
        internal static byte XorCS(byte[] data)
        {
            byte x = 0x00; foreach (var b in data) { x ^= b; }
            return x;
        }
        /// <summary>
        /// True when the XOR of all bytes, trailing checksum included, is 0; an empty array also
        /// passes.
        /// </summary>
        internal static bool XorCSValid(byte[] data)
        {
            byte x = 0x00; foreach (var b in data) { x ^= b; }
            return x == 0x00;
        }

        #region Вспомогательное

        /// <summary>
        /// Read once from the host. Used to send and decode multi-byte values low byte first on any
        /// host.
        /// </summary>
        internal static bool _littleendian = BitConverter.IsLittleEndian;

        #endregion

        #region Команды шины LBUS

        #region Работа с устройством

        internal static class Ping
        {
            internal static byte[] Result(SendDelegate method)
            {
                byte[] answer = method(bytes);
                // The reply has to be the single byte 0x20. Anything else, an empty reply
                // included, gives null.
                return answer != null && answer.Length == 0x01 && answer[0] == 0x20 ? answer : null;
            }

            /// <summary>
            /// The last byte equals the XOR of the first two, just as the other commands' appended
            /// checksum would be.
            /// </summary>
            private static byte[] bytes = new byte[] { 0x80, 0xA0, 0x20 };
        }

        #endregion

        #region Работа с энергонезависимой памятью

        internal static class ReadEEPROM
        {
            /// <summary>
            /// Frame is header, address, count and checksum. The result keeps the device's trailing
            /// checksum byte, so it is count + 1 bytes long with the data starting at index 0.
            /// </summary>
            internal static byte[] Result(SendDelegate method, byte address, byte count)
            {
                var command = new List<byte>(header);
                command.Add(address);
                command.Add(count);
                byte[] answer = method(AddXorCS(command.ToArray()));
                if (answer != null && answer.Length == count + 1 && XorCSValid(answer))
                {
                    return answer;
                }
                return null;
            }

            private static byte[] header = new byte[] { 0x80, 0xA2 };
        }

        internal static class WriteEEPROM
        {
            /// <summary>
            /// Frame is header, address, data length, the XOR of those four, then the data. The
            /// device has to answer with one byte equal to the XOR of the data. With verify the
            /// range is read back and must match, or null is returned; on success the result is
            /// that one-byte reply. The data length has to fit the one-byte length field.
            /// </summary>
            internal static byte[] Result(SendDelegate method, byte address, byte[] data, bool verify = true)
            {
                var command = new List<byte>(header);
                command.Add(address);
                command.Add((byte)data.Length);
                command.Add(XorCS(command.ToArray()));
                command.AddRange(data);
                byte checksum = XorCS(data);
                byte[] answer = method(command.ToArray());

                if (answer != null && answer.Length == 1 && answer[0] == checksum)
                {
                    if (verify)
                        return ReadEEPROM.Result(method, address, (byte)data.Length)?.Take(data.Length).SequenceEqual(data) == true ? answer : null;
                    else return answer;
                }
                return null;
            }

            private static byte[] header = new byte[] { 0x80, 0xAA };
        }

        #endregion

        #region Работа со встроенным в часы I2C-накопителем

        internal static class ReadI2C
        {
            /// <summary>
            /// Same layout as ReadEEPROM but with a two-byte address, low byte first, so 0x8000 is
            /// sent as 0x00, 0x80.
            /// </summary>
            internal static byte[] Result(SendDelegate method, ushort address, byte count)
            {
                var command = new List<byte>(header);
                command.AddRange(_littleendian ? BitConverter.GetBytes(address) : BitConverter.GetBytes(address).Reverse());
                command.Add(count);
                byte[] answer = method(AddXorCS(command.ToArray()));
                if (answer != null && answer.Length == count + 1 && XorCSValid(answer))
                {
                    return answer;
                }
                return null;
            }

            private static byte[] header = new byte[] { 0x80, 0xA4 };
        }

        internal static class WriteI2C
        {
            /// <summary>
            /// Same layout as WriteEEPROM but with a two-byte address, low byte first.
            /// </summary>
            internal static byte[] Result(SendDelegate method, ushort address, byte[] data, bool verify = true)
            {
                var command = new List<byte>(header);
                command.AddRange(_littleendian ? BitConverter.GetBytes(address) : BitConverter.GetBytes(address).Reverse());
                command.Add((byte)data.Length);
                command.Add(XorCS(command.ToArray()));
                command.AddRange(data);
                byte checksum = XorCS(data);

                byte[] answer = method(command.ToArray());
                if (answer != null && answer.Length == 1 && answer[0] == checksum)
                {
                    if (verify)
                        return ReadI2C.Result(method, address, (byte)data.Length)?.Take(data.Length).SequenceEqual(data) == true ? answer : null;
                    else return answer;
                }
                return null;
            }
            
            private static byte[] header = new byte[] { 0x80, 0xAC };
        }

        #endregion

        #endregion
    }

    #endregion
}
