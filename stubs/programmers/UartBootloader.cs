// Stand-in for the serial side of the maker's two firmware programmers: the part of the STM32 USART
// bootloader protocol (ST application note AN3155) a programmer needs to burn an image into the
// robot's flash: sync, global erase, write memory page by page, go.
using System;
using System.IO;
using System.IO.Ports;

namespace Programmers
{
    internal sealed class UartBootloader
    {
        private const byte SYNC = 0x7F;
        private const byte ACK = 0x79;
        private const byte ERASE = 0x43;
        private const byte WRITE_MEMORY = 0x31;
        private const byte GO = 0x21;
        private const uint FLASH_ADDRESS = 0x08000000;
        // The most one Write Memory command carries
        private const int PAGE_SIZE = 256;
        private const int SYNC_TRIES = 3;
        private const int ANSWER_TIMEOUT = 1000;
        private const int ERASE_TIMEOUT = 30000;

        public volatile uint Received_pages;
        public volatile uint Total_pages;

        /// <summary>
        /// Burns the image of update_version_data ([1] path, [2] port, [5] baud rate) from the
        /// start of the flash and starts it. Returns null on success, else what went wrong.
        /// </summary>
        public string Burn(string[] update_version_data)
        {
            try
            {
                byte[] image = File.ReadAllBytes(update_version_data[1]);
                Total_pages = (uint)((image.Length + PAGE_SIZE - 1) / PAGE_SIZE);
                using (SerialPort port = new SerialPort(update_version_data[2], int.Parse(update_version_data[5]), Parity.Even, 8, StopBits.One))
                {
                    port.ReadTimeout = ANSWER_TIMEOUT;
                    port.Open();
                    Connect(port);

                    // Global erase: 0xFF and its complement
                    Command(port, ERASE);
                    port.ReadTimeout = ERASE_TIMEOUT;
                    Send(port, new byte[] { 0xFF, 0x00 });
                    port.ReadTimeout = ANSWER_TIMEOUT;

                    for (int page = 0; page < Total_pages; page++)
                    {
                        // The byte count must be a multiple of 4: the last page is padded as erased flash
                        int length = Math.Min(PAGE_SIZE, image.Length - page * PAGE_SIZE);
                        byte[] data = new byte[1 + (length + 3) / 4 * 4];
                        Array.Fill(data, (byte)0xFF);
                        data[0] = (byte)(data.Length - 2);
                        Array.Copy(image, page * PAGE_SIZE, data, 1, length);
                        Command(port, WRITE_MEMORY);
                        Send(port, With_checksum(Address(FLASH_ADDRESS + (uint)(page * PAGE_SIZE))));
                        Send(port, With_checksum(data));
                        Received_pages = (uint)page + 1;
                    }

                    Command(port, GO);
                    Send(port, With_checksum(Address(FLASH_ADDRESS)));
                }
                return null;
            }
            catch (TimeoutException)
            {
                return "No answer from the robot's bootloader on " + update_version_data[2];
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// The sync byte lets the bootloader find the baud rate; it answers ACK.
        /// </summary>
        private static void Connect(SerialPort port)
        {
            for (int i = 0; i < SYNC_TRIES; i++)
            {
                port.DiscardInBuffer();
                port.Write(new byte[] { SYNC }, 0, 1);
                try
                {
                    if (port.ReadByte() == ACK) return;
                }
                catch (TimeoutException) { }
            }
            throw new TimeoutException();
        }

        /// <summary>
        /// A command goes with its complement.
        /// </summary>
        private static void Command(SerialPort port, byte command)
        {
            Send(port, new byte[] { command, (byte)~command });
        }

        private static void Send(SerialPort port, byte[] bytes)
        {
            port.Write(bytes, 0, bytes.Length);
            if (port.ReadByte() != ACK) throw new IOException("The robot's bootloader refused the burning");
        }

        private static byte[] Address(uint address)
        {
            return new byte[] { (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address };
        }

        /// <summary>
        /// The bytes followed by their XOR.
        /// </summary>
        private static byte[] With_checksum(byte[] bytes)
        {
            byte checksum = 0;
            foreach (byte b in bytes) checksum ^= b;
            byte[] result = new byte[bytes.Length + 1];
            bytes.CopyTo(result, 0);
            result[bytes.Length] = checksum;
            return result;
        }
    }
}
