/*
 * Stand-in for the speaker behind the Bluetooth LE link: the peripheral side of its OTA service.
 * It joins the 64-byte writes into frames by their length field and answers each frame from its
 * own thread, by notifications of at most 20 bytes each (the default ATT MTU of 23, less 3), so a
 * longer frame goes out in several, as the device does:
 *   cmd 1 (status request): takes the image length from the VRAM field and answers the 0x7F
 *     status TLV and its fields (battery threshold, version name, board name, hardware revision,
 *     version code, feature support with the CRC bit, unless STUB_SPEAKER_CRC=0);
 *   cmd 2: answers its parameters, among them an OTA unit of 128 bytes;
 *   cmd 9 (app ready): asks for the image four units at a time (cmd 3: offset, length, and a
 *     bitmap whose zero bits are the units it still lacks);
 *   cmd 0x0B or 4 (image packet, the n-th for the n-th unit the bitmap lacks): checks its CRC32,
 *     keeps the unit, then asks again for the units still lacking, or for the next ones, and once
 *     the whole image is in sends cmd 6 with the result (1: valid);
 *   cmd 6: answers the result again.
 * STUB_HID_FW_VERSION ("a.b.c.d", default 1.0.2.0) is the version it reports. With the setting
 * STUB_SPEAKER_STOP_AFTER=N it stops answering after N image packets, as if switched off.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Force.Crc32;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Windows.Devices.Bluetooth
{
    public class Speaker
    {
        private const byte Server = 0x09;
        private const int OtaUnit = 128;
        private const int UnitsPerRequest = 4;
        private const int NotifySize = 20;

        private readonly Func<bool> linked;
        private readonly GattCharacteristic notify;
        private readonly BlockingCollection<byte[]> frames = new BlockingCollection<byte[]>();
        private readonly List<byte> pending = new List<byte>();
        private readonly int stopAfter;
        private int packets;
        private byte[] image = new byte[0];
        private bool[] received = new bool[0];
        private int window;
        private int[] requested = new int[0];
        private int answered;

        /// <summary>The speaker that a device stood for last.</summary>
        public static Speaker Last { get; private set; }

        public string Name { get; }

        /// <summary>The firmware image, once every unit of it is in; null before.</summary>
        public byte[] Image => image.Length > 0 && received.All(r => r) ? image : null;

        internal GattDeviceService Service { get; }

        internal Speaker(string name, Func<bool> linked)
        {
            Name = name;
            this.linked = linked;
            int.TryParse(Environment.GetEnvironmentVariable("STUB_SPEAKER_STOP_AFTER"), out stopAfter);
            notify = new GattCharacteristic(new Guid("e49a28e1-f69a-11e8-8eb2-f2801f1b9fd1"), null);
            Service = new GattDeviceService(new Guid("e49a25f8-f69a-11e8-8eb2-f2801f1b9fd1"),
                new GattCharacteristic(new Guid("e49a25e0-f69a-11e8-8eb2-f2801f1b9fd1"), Write), notify);
            new Thread(Run) { IsBackground = true, Name = name }.Start();
            Last = this;
        }

        internal void PowerOff()
        {
            frames.CompleteAdding();
        }

        private bool Write(byte[] piece)
        {
            lock (pending)
            {
                if (!linked() || frames.IsAddingCompleted)
                    return false;
                pending.AddRange(piece);
                while (pending.Count >= 5)
                {
                    int size = 5 + pending[3] + (pending[4] << 8);
                    if (pending.Count < size)
                        break;
                    frames.Add(pending.GetRange(0, size).ToArray());
                    pending.RemoveRange(0, size);
                }
                return true;
            }
        }

        private void Run()
        {
            foreach (byte[] frame in frames.GetConsumingEnumerable())
            {
                if (stopAfter > 0 && packets >= stopAfter)
                    continue;
                int length = frame[3] + (frame[4] << 8);
                switch (frame[1])
                {
                    case 1:
                        Status(frame);
                        break;
                    case 2:
                        Answer(2, Field(1, Short(3000)), Field(2, Short(5000)), Field(3, Short(OtaUnit)), Field(4, Short(0)), Field(5, 0));
                        break;
                    case 9:
                        window = 0;
                        Request();
                        break;
                    case 0x0B:
                        Packet(frame[5], frame.Skip(10).Take(length - 5).ToArray(), BitConverter.ToUInt32(frame, 6));
                        break;
                    case 4:
                        Packet(frame[5], frame.Skip(6).Take(length - 1).ToArray(), null);
                        break;
                    case 6:
                        Answer(6, Field(1, (byte)(Image != null ? 1 : 0)));
                        break;
                }
            }
        }

        private void Status(byte[] frame)
        {
            for (int i = 5; i + 3 <= frame.Length; i += 3 + frame[i + 1] + (frame[i + 2] << 8))
            {
                if (frame[i] == 0x03)
                {
                    image = new byte[BitConverter.ToInt32(frame, i + 3)];
                    received = new bool[(image.Length + OtaUnit - 1) / OtaUnit];
                }
            }
            byte[] version = (Environment.GetEnvironmentVariable("STUB_HID_FW_VERSION") ?? "1.0.2.0").Split('.').Select(byte.Parse).ToArray();
            Answer(1, Field(0x7F, 0, 0, 0, 0), Field(4, 30), Field(5, version), Field(6, Encoding.ASCII.GetBytes(Name)),
                Field(7, 1), Field(8, version.Reverse().ToArray()), Field(9, (byte)(Environment.GetEnvironmentVariable("STUB_SPEAKER_CRC") == "0" ? 0 : 1)));
        }

        private void Request()
        {
            int units = Math.Min(UnitsPerRequest, received.Length - window);
            requested = Enumerable.Range(window, units).Where(unit => !received[unit]).ToArray();
            answered = 0;
            byte[] bitmap = new byte[(units + 7) / 8];
            for (int bit = 0; bit < bitmap.Length * 8; bit++)
            {
                if (bit >= units || received[window + bit])
                    bitmap[bit / 8] |= (byte)(1 << (bit % 8));
            }
            int offset = window * OtaUnit;
            Answer(3, Field(1, BitConverter.GetBytes(offset)), Field(2, BitConverter.GetBytes(Math.Min(units * OtaUnit, image.Length - offset))), Field(3, bitmap));
        }

        private void Packet(int index, byte[] data, uint? crc)
        {
            packets++;
            if (index < requested.Length)
            {
                int unit = requested[index];
                int size = Math.Min(OtaUnit, image.Length - unit * OtaUnit);
                if (data.Length == size && (crc == null || Crc32Algorithm.Compute(data) == crc))
                {
                    Array.Copy(data, 0, image, unit * OtaUnit, size);
                    received[unit] = true;
                }
            }
            if (++answered < requested.Length)
                return;
            if (requested.All(unit => received[unit]))
                window += UnitsPerRequest;
            if (window < received.Length)
                Request();
            else
                Answer(6, Field(1, 1));
        }

        private void Answer(byte command, params byte[][] fields)
        {
            byte[] tlvs = fields.SelectMany(field => field).ToArray();
            byte[] frame = new byte[] { Server, command, 0x80, (byte)tlvs.Length, (byte)(tlvs.Length >> 8) }.Concat(tlvs).ToArray();
            for (int start = 0; start < frame.Length; start += NotifySize)
                notify.Notify(frame.Skip(start).Take(NotifySize).ToArray());
        }

        private static byte[] Field(byte type, params byte[] value)
        {
            return new byte[] { type, (byte)value.Length, (byte)(value.Length >> 8) }.Concat(value).ToArray();
        }

        private static byte[] Short(int value)
        {
            return new byte[] { (byte)value, (byte)(value >> 8) };
        }
    }
}
