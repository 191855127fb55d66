/*
 * Holds one captured protocol message as text fields. Which fields are filled depends on the
 * constructor used: data only, header/rx/tx/data/checksum, or pid/data. ToString rebuilds one line
 * from whichever fields are set. GetDataPrintOut renders the space-separated hex data bytes as
 * ASCII.
 */
using System;
using System.Linq;
using System.Text;

namespace VELVIRIO.BES {
	public class CaptureMessage {
		public CaptureMessage(BesProtocolType protocol, string data) {
			Protocol = protocol;
			Data     = data;
		}

		public CaptureMessage(BesProtocolType protocol, string header, string rx, string tx, string data, string checksum) {
			Protocol = protocol;

			Header   = header;
			Rx       = rx;
			Tx       = tx;
			Data     = data;
			CheckSum = checksum;
		}

		public CaptureMessage(BesProtocolType protocol, string pid, string data) {
			Protocol = protocol;
			Pid      = pid;
			Data     = data;
		}

		public BesProtocolType Protocol {
			get;
			private set;
		}

		public string Header {
			get;
			private set;
		}

		public string Rx {
			get;
			private set;
		}

		public string Tx {
			get;
			private set;
		}

		public string Pid {
			get;
			private set;
		}

		public string Data {
			get;
			private set;
		}

		public string CheckSum {
			get;
			private set;
		}

		/// <summary>
		/// Each token must be exactly two characters. One token of any other length makes the whole
		/// result empty. Bytes 0x21 to 0x7E print as their character and all others print as '.',
		/// space (0x20) included. Example: "48 0A 69" gives "H.i".
		/// </summary>
		public string GetDataPrintOut() {
			if(string.IsNullOrEmpty(Data))
				return string.Empty;

			string[] dataBytes = Data.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);

			StringBuilder output   = new StringBuilder();
			bool          printable = true;
			foreach(string b in dataBytes) {
				if(b.Length != 2) {
					printable = false;
					break;
				}
				else {
					byte byteVal = Convert.ToByte(b, 16);
					if(byteVal >= 0x21 && byteVal <= 0x7E) {
						output.Append(Convert.ToChar(byteVal));
					}
					else {
						output.Append(".");
					}
				}
			}

			return printable ? output.ToString() : string.Empty;
		}

		/// <summary>
		/// A set Pid takes the place of Rx and Tx. When Pid is empty, Rx and Tx are written even if
		/// unset, each followed by a space. The checksum is appended directly after Data with no
		/// separator.
		/// </summary>
		public override string ToString() {
			StringBuilder output = new StringBuilder();

			if(!string.IsNullOrEmpty(Header)) {
				output.AppendFormat("{0} ", Header);
			}
			if(!string.IsNullOrEmpty(Pid)) {
				output.AppendFormat("{0} ", Pid);
			}
			else {
				output.AppendFormat("{0} {1} ", Rx, Tx);
			}
			output.Append(Data);
			if(!string.IsNullOrEmpty(CheckSum)) {
				output.AppendFormat("{0}", CheckSum);
			}

			return output.ToString();
		}
	}
}
