/*
 * Writes an array of call values to a binary stream and reads it back. The two methods mirror each
 * other case for case, so a layout change on one side must be made on the other. The reader sizes
 * its array from the leading count. It then fills each slot from the type-code byte before it; a
 * value sent as a bare code, such as null, takes no further bytes.
 */
using System;
using System.IO;

namespace Garberex.DataComm.vRemoting
{
	/// <summary> The wire form of a method's values.
	/// A count, then per value a TypeCode byte and the value: primitives, decimal, DateTime and string in their
	/// BinaryWriter form, null and DBNull as the code alone, anything else (enums, arrays, structs, classes) as a
	/// length-prefixed block of <see cref="RemotingShare.Formatter"/>. Each value keeps its exact runtime type and
	/// the reader takes no byte beyond the values.</summary>
	internal static class ParameterTypes
	{
		/// <summary> 写入参数列表。</summary>
		public static void SendParameters(BinaryWriter writer, object[] parameters)
		{
			writer.Write(parameters.Length);
			foreach (object value in parameters)
			{
				// Enums are sent as TypeCode.Object rather than under their underlying integer
				// code. They therefore go through the formatter and come back as the enum type
				// instead of, for example, an Int32.
				TypeCode code = value == null ? TypeCode.Empty : value.GetType().IsEnum ? TypeCode.Object : Type.GetTypeCode(value.GetType());
				writer.Write((byte)code);
				switch (code)
				{
					case TypeCode.Empty: case TypeCode.DBNull: break;
					case TypeCode.Boolean: writer.Write((bool)value); break;
					// The char goes out as a fixed two-byte ushort rather than through the
					// writer's text encoding, matching ReadUInt16 on the reading side.
					case TypeCode.Char: writer.Write((ushort)(char)value); break;
					case TypeCode.SByte: writer.Write((sbyte)value); break;
					case TypeCode.Byte: writer.Write((byte)value); break;
					case TypeCode.Int16: writer.Write((short)value); break;
					case TypeCode.UInt16: writer.Write((ushort)value); break;
					case TypeCode.Int32: writer.Write((int)value); break;
					case TypeCode.UInt32: writer.Write((uint)value); break;
					case TypeCode.Int64: writer.Write((long)value); break;
					case TypeCode.UInt64: writer.Write((ulong)value); break;
					case TypeCode.Single: writer.Write((float)value); break;
					case TypeCode.Double: writer.Write((double)value); break;
					case TypeCode.Decimal: writer.Write((decimal)value); break;
					// ToBinary packs the ticks and the Kind into one long, so FromBinary gives
					// back a value that keeps its Kind.
					case TypeCode.DateTime: writer.Write(((DateTime)value).ToBinary()); break;
					case TypeCode.String: writer.Write((string)value); break;
					default:
						using (MemoryStream block = new MemoryStream())
						{
							RemotingShare.Formatter.Serialize(block, value);
							writer.Write((int)block.Length);
							// GetBuffer returns the stream's whole internal array, which can be
							// longer than the data, so only Length bytes are copied after the
							// length prefix.
							writer.Write(block.GetBuffer(), 0, (int)block.Length);
						}
						break;
				}
			}
		}

		/// <summary> 读取参数列表。</summary>
		public static object[] ReceiveParameters(BinaryReader reader)
		{
			object[] values = new object[reader.ReadInt32()];
			for (int i = 0; i < values.Length; i++)
			{
				TypeCode code = (TypeCode)reader.ReadByte();
				switch (code)
				{
					// Null needs no assignment, because the new array already holds null in every
					// slot.
					case TypeCode.Empty: break;
					case TypeCode.DBNull: values[i] = DBNull.Value; break;
					case TypeCode.Boolean: values[i] = reader.ReadBoolean(); break;
					case TypeCode.Char: values[i] = (char)reader.ReadUInt16(); break;
					case TypeCode.SByte: values[i] = reader.ReadSByte(); break;
					case TypeCode.Byte: values[i] = reader.ReadByte(); break;
					case TypeCode.Int16: values[i] = reader.ReadInt16(); break;
					case TypeCode.UInt16: values[i] = reader.ReadUInt16(); break;
					case TypeCode.Int32: values[i] = reader.ReadInt32(); break;
					case TypeCode.UInt32: values[i] = reader.ReadUInt32(); break;
					case TypeCode.Int64: values[i] = reader.ReadInt64(); break;
					case TypeCode.UInt64: values[i] = reader.ReadUInt64(); break;
					case TypeCode.Single: values[i] = reader.ReadSingle(); break;
					case TypeCode.Double: values[i] = reader.ReadDouble(); break;
					case TypeCode.Decimal: values[i] = reader.ReadDecimal(); break;
					case TypeCode.DateTime: values[i] = DateTime.FromBinary(reader.ReadInt64()); break;
					case TypeCode.String: values[i] = reader.ReadString(); break;
					case TypeCode.Object:
						int length = reader.ReadInt32();
						byte[] block = reader.ReadBytes(length);
						// ReadBytes returns a shorter array at the end of the stream instead of
						// throwing. A block that declares 100 bytes but finds only 60 is therefore
						// reported here as EndOfStreamException.
						if (block.Length != length) throw new EndOfStreamException();
						values[i] = RemotingShare.Formatter.Deserialize(new MemoryStream(block));
						break;
					default: throw new InvalidDataException("未知的参数类型代码：" + (int)code);
				}
			}
			return values;
		}
	}
}
