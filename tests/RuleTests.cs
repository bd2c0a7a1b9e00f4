/*
 * Unit tests for the wand protocol and byte layouts that need no device. Frames built by
 * LBUSOperations are captured, or answered with fixed bytes, through a SendDelegate lambda. The
 * event marker, clock registers, event entries and the bit and BCD helpers are fed hand-built
 * arrays and checked field by field. Several expectations use the current UTC year, because the
 * clock keeps only the year's remainder modulo 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace WalkMateNumber
{
    public class LBUSOperationsTests
    {
        [Fact]
        public void FramesCarryXorOfTheirHeader()
        {
            // The device records every frame and answers null, so this test checks only what is
            // sent.
            var frames = new List<byte[]>();
            SendDelegate device = f => { frames.Add(f); return null; };
            LBUSOperations.Ping.Result(device);
            LBUSOperations.ReadEEPROM.Result(device, 0x05, 0x01);
            LBUSOperations.ReadI2C.Result(device, 0x8000, 0x10);
            LBUSOperations.WriteI2C.Result(device, 0x0102, new byte[] { 0x12, 0x34 });

            // The header ends with the XOR of its bytes, so a whole header XORs to zero: 0x80 ^
            // 0xA0 = 0x20. The wand program drops any header that does not.
            Assert.Equal(new byte[] { 0x80, 0xA0, 0x20 }, frames[0]);
            Assert.Equal(new byte[] { 0x80, 0xA2, 0x05, 0x01, 0x80 ^ 0xA2 ^ 0x05 ^ 0x01 }, frames[1]);
            // The I2C address 0x8000 goes low byte first (0x00, 0x80), then the count 0x10.
            Assert.Equal(new byte[] { 0x80, 0xA4, 0x00, 0x80, 0x10, 0x80 ^ 0xA4 ^ 0x00 ^ 0x80 ^ 0x10 }, frames[2]);
            // Address 0x0102 low byte first, then the data length 2, then the checksum. The data
            // bytes follow and are not covered by the checksum.
            Assert.Equal(new byte[] { 0x80, 0xAC, 0x02, 0x01, 0x02, 0x80 ^ 0xAC ^ 0x02 ^ 0x01 ^ 0x02, 0x12, 0x34 }, frames[3]);
        }

        [Fact]
        public void AnswersOfWrongLengthOrChecksumGiveNull()
        {
            // A ping is accepted only when the answer is the single byte 0x20. A longer or empty
            // answer gives null.
            Assert.NotNull(LBUSOperations.Ping.Result(f => new byte[] { 0x20 }));
            Assert.Null(LBUSOperations.Ping.Result(f => new byte[] { 0x20, 0x20 }));
            Assert.Null(LBUSOperations.Ping.Result(f => new byte[0]));

            // A read answer is the requested bytes plus their XOR: 0x07 ^ 0x03 = 0x04. A wrong
            // checksum or a missing byte gives null.
            Assert.Equal(new byte[] { 0x07, 0x03, 0x04 }, LBUSOperations.ReadEEPROM.Result(f => new byte[] { 0x07, 0x03, 0x04 }, 0x05, 0x02));
            Assert.Null(LBUSOperations.ReadEEPROM.Result(f => new byte[] { 0x07, 0x03, 0x05 }, 0x05, 0x02));
            Assert.Null(LBUSOperations.ReadEEPROM.Result(f => new byte[] { 0x07, 0x07 }, 0x05, 0x02));

            // For one byte 0x01 the checksum must be 0x01, so 0x00 fails. The next answer is one
            // byte too long.
            Assert.Null(LBUSOperations.ReadI2C.Result(f => new byte[] { 0x01, 0x00 }, 0x0000, 0x01));
            Assert.Null(LBUSOperations.ReadI2C.Result(f => new byte[] { 0x01, 0x01, 0x00 }, 0x0000, 0x01));
        }

        [Fact]
        public void WriteWhoseReadBackDiffersGivesNull()
        {
            // Запись подтверждается XOR данных, но при чтении жезл отдаёт другой байт.
            SendDelegate device = f => f[1] == 0xAA || f[1] == 0xAC ? new byte[] { 0x2A } : new byte[] { 0x2B, 0x2B };
            // The device acknowledges writes with 0x2A, the XOR of the single data byte. Its reads
            // return 0x2B with checksum 0x2B. The tests expect null from a write whose read-back
            // differs, unless the last argument is false.
            Assert.Null(LBUSOperations.WriteEEPROM.Result(device, 0x05, new byte[] { 0x2A }));
            Assert.Null(LBUSOperations.WriteI2C.Result(device, 0x0000, new byte[] { 0x2A }));
            Assert.NotNull(LBUSOperations.WriteI2C.Result(device, 0x0000, new byte[] { 0x2A }, false));
            // With read-back off the write still fails here, because the acknowledgement 0x2A is
            // not the XOR of the data 0x2B.
            Assert.Null(LBUSOperations.WriteEEPROM.Result(device, 0x05, new byte[] { 0x2B }, false));
        }
    }

    public class EventMarkerTests
    {
        [Fact]
        public void AddressAndOverflowShareTwoLittleEndianBytes()
        {
            // 0x10, 0x81 little-endian is 0x8110. Bit 15 is the overflow flag and the low 15 bits,
            // 0x0110, are the address.
            var marker = new EventMarker(new byte[] { 0x10, 0x81 });
            Assert.True(marker.Overflow);
            Assert.Equal(0x0110, marker.Address);

            marker.Overflow = false;
            marker.Address = 0x7FF8;
            Assert.Equal(new byte[] { 0xF8, 0x7F }, marker.RawData);
            marker.Overflow = true;
            Assert.Equal(0x7FF8, marker.Address);
            // Setting overflow turns bit 15 on (0x7FF8 becomes 0xFFF8) and leaves the address
            // alone.
            Assert.Equal(new byte[] { 0xF8, 0xFF }, marker.RawData);

            // 0x8000 needs bit 15, which belongs to the flag, so the test expects an exception.
            Assert.Throws<InvalidOperationException>(() => marker.Address = 0x8000);
        }
    }

    public class DeviceClockStateTests
    {
        [Fact]
        public void ClockValueRoundTripsThroughBcdRegisters()
        {
            // The current year is used so that the year's remainder modulo 4 decodes back to the
            // same year.
            var t = new DateTime(DateTime.UtcNow.Year, 3, 15, 21, 45, 30, 120, DateTimeKind.Utc);
            var state = new DeviceClockState(new byte[16]);
            state.ClockValue = t;

            Assert.Equal(t, state.ClockValue);
            // Registers 1 to 4 are BCD hundredths (120 ms gives 12), seconds, minutes and hours.
            // This is the layout the wand program writes into a new image.
            Assert.Equal(new byte[] { 0x12, 0x30, 0x45, 0x21 }, new[] { state.RawData[1], state.RawData[2], state.RawData[3], state.RawData[4] });
            // Год хранится смещением от ближайшего високосного года.
            Assert.Equal((t.Year % 4) << 6 | 0x15, state.RawData[5]);
            // Register 6 holds the day of week in bits 5-7 above the BCD month.
            Assert.Equal((int)t.DayOfWeek << 5 | 0x03, state.RawData[6]);
        }

        [Fact]
        public void MaskBitTakesTheCurrentYearAndBadMonthThrows()
        {
            // Register 0 is 0x08, which the test name ties to the mask bit. Byte 5, 0xC1, holds
            // year remainder 3 over day 01. With the bit set, the expected year is the current one
            // whatever the remainder.
            var state = new DeviceClockState(new byte[] { 0x08, 0x00, 0x00, 0x00, 0x00, 0xC1, 0x03 });
            Assert.Equal(new DateTime(DateTime.UtcNow.Year, 3, 1), state.ClockValue);

            // BCD month 0x13 is thirteen, for which the test expects ArgumentOutOfRangeException.
            state.RawData[6] = 0x13;
            Assert.Throws<ArgumentOutOfRangeException>(() => state.ClockValue);
        }

        [Fact]
        public void YearOffsetGivesTheLatestSuchYearUpToNow()
        {
            // Смещение 0-3 от високосного года: последний год не позже текущего с этим смещением.
            int now = DateTime.UtcNow.Year;
            for (int offset = 0; offset < 4; offset++)
            {
                // Exactly one of the four years up to now has each remainder. For example, if the
                // current year leaves remainder 1, remainder 2 maps to three years back.
                int year = Enumerable.Range(now - 3, 4).Single(y => y % 4 == offset);
                var state = new DeviceClockState(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, (byte)(offset << 6 | 0x15), 0x03 });
                Assert.Equal(year, state.ClockValue.Year);
                // Event bytes: four key bytes, then minutes, hours, the year/day byte and the
                // month. False means the year bits are used.
                var entry = new DeviceEventEntry(new byte[] { 0, 0, 0, 0, 0x30, 0x09, (byte)(offset << 6 | 0x15), 0x03 }, false);
                Assert.Equal(year, entry.DateTime.Year);
            }
        }

        [Fact]
        public void TwelveHourModeKeepsNoonAndMidnight()
        {
            // Бит 7 - 12-часовой режим, бит 6 - после полудня: полдень 12 PM (0xD2), полночь 12 AM (0x92).
            var state = new DeviceClockState(new byte[] { 0x08, 0x00, 0x00, 0x00, 0x80, 0x15, 0x03 });
            // Register 4 was 0x80, so the clock is in 12-hour mode when the time is written.
            state.ClockValue = new DateTime(DateTime.UtcNow.Year, 3, 15, 12, 30, 0);
            // Noon is 0x80 (12-hour) | 0x40 (after noon) | BCD 12. Midnight below is 0x80 | 0x12
            // with the after-noon bit clear.
            Assert.Equal(0xD2, state.RawData[4]);
            Assert.Equal(12, state.ClockValue.Hour);
            state.ClockValue = new DateTime(DateTime.UtcNow.Year, 3, 15, 0, 30, 0);
            Assert.Equal(0x92, state.RawData[4]);
            Assert.Equal(0, state.ClockValue.Hour);

            // Event entries decode the same 12-hour hour byte as the clock.
            Assert.Equal(12, new DeviceEventEntry(new byte[] { 0, 0, 0, 0, 0x30, 0xD2, 0x15, 0x03 }, true).DateTime.Hour);
            Assert.Equal(0, new DeviceEventEntry(new byte[] { 0, 0, 0, 0, 0x30, 0x92, 0x15, 0x03 }, true).DateTime.Hour);
        }
    }

    public class DeviceEventEntryTests
    {
        [Fact]
        public void EventBytesGiveKeyTimeAndFlags()
        {
            // Флаг маски: биты года не учитываются, год текущий.
            var entry = new DeviceEventEntry(new byte[] { 0x78, 0x56, 0x34, 0x12, 0x80 | 0x30, 0x09, 0x15, 0x03 }, true);
            // The key is read little-endian. Bit 7 of the minutes byte (0x80 | 0x30) is the
            // low-battery flag and leaves 30 minutes.
            Assert.Equal(0x12345678u, entry.KeyNumber);
            Assert.True(entry.BatteryLow);
            Assert.False(entry.CaseOpened);
            Assert.Equal(new DateTime(DateTime.UtcNow.Year, 3, 15, 9, 30, 0), entry.DateTime);

            // An all-ones key is expected to read as case opened, with the battery bit clear.
            var opened = new DeviceEventEntry(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x30, 0x09, 0x15, 0x03 }, false);
            Assert.True(opened.CaseOpened);
            Assert.False(opened.BatteryLow);
        }
    }

    public class BitwiseByteOperationsTests
    {
        [Fact]
        public void MaskedFieldsKeepTheOtherBits()
        {
            // 0xC5 & 0xC0 = 0xC0, shifted down to the mask's lowest bit, gives 3.
            Assert.Equal(3, BitwiseByteOperations.GetMaskedValue(0xC5, 0xC0));
            byte value = 0xC5;
            // Bits 4-5 of 0xC5 are 00. Writing 2 into mask 0x30 sets 0x20, giving 0xE5. Clearing
            // bit 7 then gives 0x65.
            BitwiseByteOperations.SetMaskedValue(ref value, 0x30, 0x02);
            Assert.Equal(0xE5, value);
            BitwiseByteOperations.SetBit(ref value, 7, false);
            Assert.Equal(0x65, value);
        }

        [Fact]
        public void BcdHoldsTwoDigits()
        {
            Assert.Equal(0x59, BitwiseByteOperations.IntToBCD(59));
            Assert.Equal(59, BitwiseByteOperations.BCDToInt(0x59));
            // One BCD byte holds only two digits, so 100 is expected to throw.
            Assert.Throws<InvalidOperationException>(() => BitwiseByteOperations.IntToBCD(100));
        }
    }
}
