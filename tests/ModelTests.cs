/*
 * Checks LocoNetMessageTesterModel without a server. Each case sets Validate, AddChecksum and then
 * Message, and reads back CanSend, CheckSum and ErrorMessage. The event test records
 * PropertyChange names in the order they are raised. The send test depends on the model's client
 * never having connected.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using net.sf.loconetovertcp.lnmsgtest;
using Xunit;

namespace net.sf.loconetovertcp.tests {
    public class ModelTests {
        /// <summary>
        /// Every test gets a fresh model over a TcpClient that is created but never connected.
        /// </summary>
        private static LocoNetMessageTesterModel model() {
            return new LocoNetMessageTesterModel(new LoconetOverTcpClient(new TcpClient(), null));
        }

        /// <summary>
        /// The expected checksums fit the inverted XOR of the typed bytes. A0^2F^00 = 8F gives 70,
        /// and a typed 71 leaves FE, which gives 01, with the fault naming 70. Lowercase letters
        /// and comma, semicolon or tab separators parse alike. An unparsable byte such as 2G blanks
        /// the checksum. For E4 the second byte sets the length, so 07 fails with the fault naming
        /// 7 bytes.
        /// </summary>
        [Theory]
        [InlineData("A0 2F 00", true, true, true, "70", "")]
        [InlineData("a0,2f;0\t", true, true, true, "70", "")]
        [InlineData("", true, true, false, "", "")]
        [InlineData("A0 2F 00 70", true, false, true, "00", "")]
        [InlineData("A0 2F 00 71", true, false, false, "01", "70")]
        [InlineData("20 2F", true, true, false, "F0", "20")]
        [InlineData("20 2F", false, true, true, "F0", "")]
        [InlineData("A0 2G", false, true, false, "", "2G")]
        [InlineData("A0 2F 80", true, true, false, "F0", "Byte 3")]
        [InlineData("A0 2F", true, true, false, "70", "4 bytes")]
        [InlineData("E4 06 00 00 00", true, true, true, "1D", "")]
        [InlineData("E4 07 00 00 00", true, true, false, "1C", "7 bytes")]
        public void MessageRules(string message, bool validate, bool addChecksum, bool canSend, string checkSum, string fault) {
            LocoNetMessageTesterModel m = model();
            m.Validate = validate;
            m.AddChecksum = addChecksum;
            m.Message = message;
            Assert.Equal(canSend, m.CanSend);
            Assert.Equal(checkSum, m.CheckSum);
            if (fault == "") Assert.Equal("", m.ErrorMessage);
            else Assert.Contains(fault, m.ErrorMessage);
        }

        [Fact]
        public void ChangesRaiseAnEventForEachPropertyThatChanged() {
            LocoNetMessageTesterModel m = model();
            List<string> changed = new List<string>();
            m.PropertyChange += (s, e) => changed.Add(e.PropertyName);
            m.Message = "A0 2F 00";
            Assert.Equal(new[] { "message", "checkSum", "canSend" }, changed);
            changed.Clear();
            m.Validate = true;
            // No event is raised here because Validate already holds true on a new model.
            Assert.Empty(changed);
            m.AddChecksum = false;
            // Without an added checksum the last typed byte, 00, no longer matches, so CanSend and
            // the fault text change too.
            Assert.Equal(new[] { "addChecksum", "canSend", "errorMessage" }, changed);
        }

        [Fact]
        public void SendWithoutConnectionSaysWhy() {
            LocoNetMessageTesterModel m = model();
            m.Message = "A0 2F 00";
            m.send();
            Assert.StartsWith("Sending failed", m.ErrorMessage);
        }
    } // class ModelTests
} // namespace
