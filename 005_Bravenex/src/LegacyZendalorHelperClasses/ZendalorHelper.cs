/*
 * Converts between device data and the bytes or text the device exchanges. Outgoing records use
 * fixed-width layouts: integers are little-endian through IntToLittleEndian, and strings are
 * zero-padded through StringToFixedBytes using code page 1256. Incoming text replies start with
 * "@#@", then a command character, and end with "##"; each parser matches them with a regular
 * expression and sets its out values to -1 or empty before matching. The static constructor calls
 * EncodingProviderRegistration.EnsureRegistered before any member runs, so the registration comes
 * ahead of every GetEncoding(1256) call.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System;
using Bravenex.LegacyZendalorModel;

namespace Bravenex.LegacyZendalorHelperClasses
{
	internal class ZendalorHelper
	{
		internal static byte[] SerializeNetworkSetting(netNetworkSetting setting, out CommandResult result)
		{
			var list = new List<byte>();
			result = CommandResult.OK;
			// All four address fields must pass IsValidIp, or the method returns null with
			// InvalidIPFormat. On success the record is 141 bytes: 140 bytes of fields in the
			// order ReadNetworkSetting reads them, then one trailing zero.
			if (IsValidIp(setting._server_ip) && IsValidIp(setting._network_ip_mask) && IsValidIp(setting._local_ip) && IsValidIp(setting._defult_getway))
			{
				list.AddRange(StringToFixedBytes(setting._server_ip, 16));
				// The port is written as four bytes, but ReadNetworkSetting rebuilds it from only
				// the first three.
				list.AddRange(IntToLittleEndian(setting._port, 4));
				list.AddRange(StringToFixedBytes(setting._ssid, 20));
				list.AddRange(StringToFixedBytes(setting._security_mode.ToUpper(), 16));
				list.AddRange(StringToFixedBytes(setting._encrypt_type.ToUpper(), 16));
				list.AddRange(StringToFixedBytes(setting._wskey, 20));
				list.AddRange(StringToFixedBytes(setting._local_ip, 16));
				list.AddRange(StringToFixedBytes(setting._network_ip_mask, 16));
				list.AddRange(StringToFixedBytes(setting._defult_getway, 16));
				list.Add(0);
				return list.ToArray();
			}
			result = CommandResult.InvalidIPFormat;
			return null;
		}
		static ZendalorHelper()
		{
			EncodingProviderRegistration.EnsureRegistered();
		}
		internal static bool ParseLoginResponse(string response, out int number, out string name, out string role)
		{
			number = -1;
			name = role = string.Empty;
			// A matching reply looks like "@#@q\n7, name, role,OK##". The number, name and role
			// are captured after the header.
			var match = Regex.Match(response, "^@#@q\n(?<no>\\d*), (?<name>[^,]*), (?<role>[^,]*),OK##");
			if (!match.Success)
			{
				return false;
			}
			number = Convert.ToInt32(match.Groups["no"].Value);
			name = match.Groups["name"].Value;
			role = match.Groups["role"].Value;
			return true;
		}
		internal static object BytesToStructure(byte[] bytes, int size, Type type)
		{
				var intPtr = Marshal.AllocHGlobal(size);
				Marshal.Copy(bytes, 0, intPtr, size);
				var result = Marshal.PtrToStructure(intPtr, type);
				Marshal.FreeHGlobal(intPtr);
				return result;
		}

		internal static byte[] StringToFixedBytes(string text, int length)
		{
			// Truncation keeps length-1 characters. Setting the last byte afterwards keeps a
			// terminating zero even when the text is exactly length long. For example, length 4
			// turns "ABCD" into 41 42 43 00.
			if (text.Length > length)
			{
				text = text.Substring(0, length - 1);
			}
			var bytes = Encoding.GetEncoding(1256).GetBytes(text);
			var array = new byte[length];
			for (var i = 0; i < length; i++)
			{
				if (i < bytes.Length)
				{
					array[i] = bytes[i];
				}
				else
				{
					array[i] = 0;
				}
			}
			array[length - 1] = 0;
			return array;
		}
		internal static byte CharToByte(char value)
		{
			return (byte)value;
		}
		internal static byte BoolToByte(bool value)
		{
			if (!value)
			{
				return 0;
			}
			return 1;
		}
		internal static bool IsOkResponse(string response)
		{
			return response.Trim().Equals("@#@3##");
		}
		internal static bool TryParseCount(string response, out int count)
		{
			// There is no start anchor, so only the trimmed ending must match. For example,
			// "@#@k\n12##" yields 12.
			var match = Regex.Match(response.Trim(), "@#@\\w\\n(?<count>\\d+)##$");
			if (match.Success)
			{
				count = Convert.ToInt32(match.Groups["count"].Value);
				return true;
			}
			count = -1;
			return false;
		}
		internal static netPLU DeserializePlu(string response)
		{
			var plu = new netPLU();
			// The reply holds ten newline-separated fields. The unit must be A, Q or W, and the
			// single "." matches any one character before "##".
			var match = Regex.Match(response, "^@#@j\n(?<plu_index>\\d+)\n(?<product_id>\\d+)\n(?<price>\\d*)\n(?<name>[^\n]*)\n(?<barcode>[^\n]*)\n(?<unit>[AQW])\n(?<discount>\\d*)\n(?<tax>\\d*)\n(?<change_price>(True|False))\n(?<purchase_price>\\d*).##$");
			if (!match.Success)
			{
				return null;
			}
			plu.attrib = 78;
			plu.barcode = match.Groups["barcode"].Value;
			plu.change_price = match.Groups["change_price"].Value == "True";
			plu.discount = Convert.ToInt32(match.Groups["discount"].Value);
			plu.name = match.Groups["name"].Value;
			// The device index is zero-based and memory is one-based, so index 0 becomes memory 1.
			// SerializePlu and SerializePluText subtract the 1 again.
			plu.memory = Convert.ToInt32(match.Groups["plu_index"].Value) + 1;
			plu.price = Convert.ToInt32(match.Groups["price"].Value);
			plu.purchase_price = Convert.ToInt32(match.Groups["purchase_price"].Value);
			plu.prod_id = Convert.ToInt32(match.Groups["product_id"].Value);
			plu.tax = Convert.ToByte(match.Groups["tax"].Value);
			plu.unit = (byte)match.Groups["unit"].Value[0];
			return plu;
		}
		internal static bool TryParseVersion(string response, out int version, out int build)
		{
			build = -1;
			version = -1;
			var match = Regex.Match(response, "^@#@.\n(?<version>\\d+)\n(?<build>\\d+).##$");
			if (!match.Success)
			{
				return false;
			}
			version = Convert.ToInt32(match.Groups["version"].Value);
			build = Convert.ToInt32(match.Groups["build"].Value);
			return true;
		}
		internal static bool GetDailyReportTotal(string response, out long totalPrice, out long totalWeight, out long totalQuantity)
		{
			totalWeight = -1L;
			totalQuantity = -1L;
			totalPrice = -1L;
			// The totals are parsed as Int64, so values beyond the Int32 range still fit.
			var match = Regex.Match(response, "^@#@.\n(?<total_price>\\d+)\n(?<total_weight>\\d+)\n(?<total_quantity>\\d+).##$");
			if (!match.Success)
			{
				return false;
			}
			totalPrice = Convert.ToInt64(match.Groups["total_price"].Value);
			totalWeight = Convert.ToInt64(match.Groups["total_weight"].Value);
			totalQuantity = Convert.ToInt64(match.Groups["total_quantity"].Value);
			return true;
		}
		internal static bool GetDailyReportDetail(string response, IList<netDailyReportDetail> reportList)
		{
			// The last three characters are cut off before splitting. The segment before the first
			// '\r' is skipped. Segments that don't match are ignored, and the method returns true
			// whatever was added.
			response = response.Substring(0, response.Length - 3);
			var array = response.Split('\r');
			for (var i = 1; i < array.Length; i++)
			{
				var match = Regex.Match(array[i], "(?<price>\\d+)\n(?<quantity>\\d+)\n(?<product_id>\\d+)\n(?<name>[^\n]+)\n(?<discount>\\d+)\n(?<unit>.)");
				if (match.Success)
				{
					var item = new netDailyReportDetail
					{
						Discount = Convert.ToInt32(match.Groups["discount"].Value),
						Name = match.Groups["name"].Value,
						Price = Convert.ToInt32(match.Groups["price"].Value),
						Product_id = Convert.ToInt32(match.Groups["product_id"].Value),
						Weight_quantity = Convert.ToInt32(match.Groups["quantity"].Value),
						Unit = (byte)match.Groups["unit"].Value[0]
					};
					reportList.Add(item);
				}
			}
			
			return true;
		}
		internal static bool HasCommandPrefix(string response, byte command)
		{
			// The command byte is cast to a character, so the check asks whether the reply starts
			// with "@#@" followed by that character.
			return Regex.Match(response, $"^@#@{(char)command}").Success;
		}
		internal static byte[] StructureToBytes(object structure, int size, Type type)
		{
			var array = new byte[size];
			var intPtr = Marshal.AllocHGlobal(size);
			// The structure is marshaled into a temporary unmanaged buffer of size bytes, copied
			// out to a managed array, and the buffer is then freed.
			Marshal.StructureToPtr(structure, intPtr, fDeleteOld: true);
			Marshal.Copy(intPtr, array, 0, size);
			Marshal.FreeHGlobal(intPtr);
			return array;
		}
		private static bool IsShorterThan(string text, int length)
		{
			if (text.Length >= length)
			{
				return false;
			}
			return true;
		}

		private static bool IsValidIp(string ip)
		{
			if (!Regex.IsMatch(ip, "^\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}$"))
			{
				return false;
			}
			foreach (var octet in ip.Split('.'))
			{
				if (Convert.ToInt32(octet) > 255)
				{
					return false;
				}
			}
			return true;
		}
		internal static netNetworkSetting ReadNetworkSetting(BinaryReader reader)
		{
			var setting = new netNetworkSetting();
			var array = reader.ReadBytes(16);
			setting._server_ip = Encoding.ASCII.GetString(array, 0, array.Length).TrimEnd('\0');
			array = reader.ReadBytes(4);
			// Only three bytes count toward the port. For example, bytes 90 1F 00 00 give 144 + 31
			// * 256 = 8080.
			setting._port = array[0] + array[1] * 256 + array[2] * 65536;
			array = reader.ReadBytes(20);
			// The SSID and key are decoded with code page 1256, as SerializeNetworkSetting wrote
			// them. Addresses and modes use ASCII. TrimEnd drops the zero padding.
			setting._ssid = Encoding.GetEncoding(1256).GetString(array, 0, array.Length).TrimEnd('\0');
			array = reader.ReadBytes(16);
			setting._security_mode = Encoding.ASCII.GetString(array, 0, array.Length).TrimEnd('\0');
			array = reader.ReadBytes(16);
			setting._encrypt_type = Encoding.ASCII.GetString(array, 0, array.Length).TrimEnd('\0');
			array = reader.ReadBytes(20);
			setting._wskey = Encoding.GetEncoding(1256).GetString(array, 0, array.Length).TrimEnd('\0');
			array = reader.ReadBytes(16);
			setting._local_ip = Encoding.ASCII.GetString(array, 0, array.Length).TrimEnd('\0');
			array = reader.ReadBytes(16);
			setting._network_ip_mask = Encoding.ASCII.GetString(array, 0, array.Length).TrimEnd('\0');
			array = reader.ReadBytes(16);
			setting._defult_getway = Encoding.ASCII.GetString(array, 0, array.Length).TrimEnd('\0');
			return setting;
		}
		internal static byte[] SerializePluText(netPLU plu)
		{
			// Produces one comma-separated line of thirteen fields ending in a newline. The index
			// is memory minus 1, and unit and attrib are written as characters.
			var line = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}\n", plu.memory - 1, plu.prod_id, plu.price, plu.discount, plu.name, plu.barcode, (char)plu.unit, (char)plu.attrib, plu.tax, plu.change_price ? "True" : "False", plu.purchase_price, plu.stock, plu.point_order);
			return Encoding.GetEncoding(1256).GetBytes(line);
		}
		internal static byte[] NumberToBytes(int value)
		{
			return Encoding.GetEncoding(1256).GetBytes(value.ToString());
		}
		internal static byte[] SerializePlu(netPLU plu)
		{
			try
			{
				// A null barcode is replaced with an empty string on the caller's object itself,
				// before StringToFixedBytes reads its length.
				if (plu.barcode == null)
				{
					plu.barcode = "";
				}
				// The record layout is: four ints, name, barcode, four single bytes, three zero
				// ints, three more ints, the reserve byte and three zero bytes. That makes 48 +
				// MAX_NAME_LENGTH + MAX_BARCODE_NUM bytes. Any exception makes the method return
				// null instead of a record.
				var list = new List<byte>();
				list.AddRange(IntToLittleEndian(plu.memory - 1, 4));
				list.AddRange(IntToLittleEndian(plu.prod_id, 4));
				list.AddRange(IntToLittleEndian(plu.price, 4));
				list.AddRange(IntToLittleEndian(plu.discount, 4));
				list.AddRange(StringToFixedBytes(plu.name, Global.MAX_NAME_LENGTH));
				list.AddRange(StringToFixedBytes(plu.barcode, Global.MAX_BARCODE_NUM));
				list.Add(plu.unit);
				list.Add(plu.attrib);
				list.Add(plu.tax);
				list.Add(Convert.ToByte(plu.change_price));
				list.AddRange(IntToLittleEndian(0, 4));
				list.AddRange(IntToLittleEndian(0, 4));
				list.AddRange(IntToLittleEndian(0, 4));
				list.AddRange(IntToLittleEndian(plu.purchase_price, 4));
				list.AddRange(IntToLittleEndian(plu.stock, 4));
				list.AddRange(IntToLittleEndian(plu.point_order, 4));
				list.Add(plu.reserve);
				list.Add(0);
				list.Add(0);
				list.Add(0);
				return list.ToArray();
			}
			catch (Exception)
			{
				return null;
			}
		}
		internal static byte[] IntToLittleEndian(int value, int length)
		{
			var array = new byte[length];
			for (var i = 0; i < length; i++)
			{
				// Each pass takes the low byte and shifts the rest down. For example, 8080 with
				// length 4 gives 90 1F 00 00. Higher bytes beyond length are dropped.
				array[i] = (byte)(value % 256);
				value /= 256;
			}
			return array;
		}
	}
}
