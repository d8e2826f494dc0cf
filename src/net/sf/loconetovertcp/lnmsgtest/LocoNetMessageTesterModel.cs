using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using de.gardeto.csbeans;

namespace net.sf.loconetovertcp.lnmsgtest {
    /// <summary>
    /// Logic of the main window: parses the typed message, validates it, computes its checksum
    /// and sends it. Each change is raised as a PropertyChange event.
    /// </summary>
    public class LocoNetMessageTesterModel : Bean {
        private static readonly char[] SEPARATORS = { ' ', ',', ';', '\t' };
        private static readonly Regex HEX_BYTE = new Regex("^[0-9A-Fa-f]{1,2}$");

        private readonly LoconetOverTcpClient client;
        private String message = "";
        private bool validate = true;
        private bool addChecksum = true;
        private String checkSum = "";
        private bool canSend = false;
        private String errorMessage = "";

        public LocoNetMessageTesterModel(LoconetOverTcpClient client) {
            this.client = client;
        }

        /// <summary>
        /// The message as typed: hex bytes separated by spaces, commas, semicolons or tabs.
        /// </summary>
        public String Message {
            get { return message; }
            set {
                String oldValue = message;
                message = value == null ? "" : value;
                firePropertyChange("message", oldValue, message);
                update();
            }
        }

        /// <summary>
        /// Whether only a well-formed LocoNet message can be sent.
        /// </summary>
        public bool Validate {
            get { return validate; }
            set {
                bool oldValue = validate;
                validate = value;
                firePropertyChange("validate", oldValue, value);
                update();
            }
        }

        /// <summary>
        /// Whether the message is typed without its checksum, which send() appends.
        /// </summary>
        public bool AddChecksum {
            get { return addChecksum; }
            set {
                bool oldValue = addChecksum;
                addChecksum = value;
                firePropertyChange("addChecksum", oldValue, value);
                update();
            }
        }

        /// <summary>
        /// The checksum of the typed bytes as two hex digits, "" when there are none.
        /// </summary>
        public String CheckSum {
            get { return checkSum; }
        }

        public bool CanSend {
            get { return canSend; }
        }

        /// <summary>
        /// The first fault of the message, "" when it is empty or can be sent.
        /// </summary>
        public String ErrorMessage {
            get { return errorMessage; }
        }

        /// <summary>
        /// Sends the message, with its checksum when AddChecksum is on.
        /// </summary>
        public void send() {
            if (!canSend) return;
            setErrorMessage("");
            try {
                client.send(bytesToSend(parse(message, out _)));
            } catch (Exception e) when (e is IOException || e is InvalidOperationException) {
                setErrorMessage("Sending failed: " + e.Message);
            }
        } // send

        private void update() {
            String newCheckSum = "";
            bool newCanSend = false;
            String newErrorMessage = "";
            String badToken;
            byte[] typed = parse(message, out badToken);
            if (typed == null) {
                newErrorMessage = "\"" + badToken + "\" is not a hex byte.";
            } else if (typed.Length > 0) {
                newCheckSum = checkSumOf(typed, typed.Length).ToString("X2");
                if (validate) newErrorMessage = findFault(bytesToSend(typed));
                newCanSend = newErrorMessage == "";
            }
            String oldCheckSum = checkSum;
            checkSum = newCheckSum;
            firePropertyChange("checkSum", oldCheckSum, newCheckSum);
            bool oldCanSend = canSend;
            canSend = newCanSend;
            firePropertyChange("canSend", oldCanSend, newCanSend);
            setErrorMessage(newErrorMessage);
        } // update

        private void setErrorMessage(String value) {
            String oldValue = errorMessage;
            errorMessage = value;
            firePropertyChange("errorMessage", oldValue, value);
        }

        /// <summary>
        /// The typed bytes, or null with the first token that is not a hex byte.
        /// </summary>
        private static byte[] parse(String text, out String badToken) {
            List<byte> bytes = new List<byte>();
            badToken = null;
            foreach (String token in text.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries)) {
                if (!HEX_BYTE.IsMatch(token)) {
                    badToken = token;
                    return null;
                }
                bytes.Add(Convert.ToByte(token, 16));
            }
            return bytes.ToArray();
        } // parse

        private byte[] bytesToSend(byte[] typed) {
            if (!addChecksum) return typed;
            byte[] bytes = new byte[typed.Length + 1];
            typed.CopyTo(bytes, 0);
            bytes[typed.Length] = checkSumOf(typed, typed.Length);
            return bytes;
        } // bytesToSend

        /// <summary>
        /// The byte that makes the XOR of the first count bytes and itself 0xFF.
        /// </summary>
        private static byte checkSumOf(byte[] bytes, int count) {
            byte sum = 0xFF;
            for (int i = 0; i < count; i++) sum ^= bytes[i];
            return sum;
        }

        /// <summary>
        /// The first fault of a LocoNet message, checksum included, or "".
        /// </summary>
        private static String findFault(byte[] bytes) {
            if ((bytes[0] & 0x80) == 0) {
                return "The first byte (the opcode) " + bytes[0].ToString("X2") + " lacks bit 7.";
            }
            for (int i = 1; i < bytes.Length; i++) {
                if ((bytes[i] & 0x80) != 0) {
                    return "Byte " + (i + 1) + " (" + bytes[i].ToString("X2") + ") has bit 7 set.";
                }
            }
            // bits 6 and 5 of the opcode give the length; 11 says the second byte holds it
            int length;
            switch (bytes[0] & 0x60) {
            case 0x00: length = 2; break;
            case 0x20: length = 4; break;
            case 0x40: length = 6; break;
            default:
                if (bytes.Length < 2) {
                    return "The opcode " + bytes[0].ToString("X2") + " needs a second byte with the length.";
                }
                length = bytes[1];
                break;
            }
            if (bytes.Length != length) {
                return "The opcode " + bytes[0].ToString("X2") + " needs " + length
                    + " bytes with the checksum, not " + bytes.Length + ".";
            }
            byte right = checkSumOf(bytes, bytes.Length - 1);
            if (bytes[bytes.Length - 1] != right) {
                return "The checksum " + bytes[bytes.Length - 1].ToString("X2") + " is wrong, it should be "
                    + right.ToString("X2") + ".";
            }
            return "";
        } // findFault
    } // class LocoNetMessageTesterModel
} // namespace
