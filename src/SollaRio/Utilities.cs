/*
 * Stream, enum and reflection helpers. Each extension wrapper forwards to the instance member of
 * the same name, which C# binds ahead of any extension, so none of them calls itself.
 */
using System;
using System.IO;
using System.Reflection;

namespace SollaRio
{
	public static class Utilities
	{
		public static void CopyStream(Stream input, Stream output)
		{
			// Reads from the current position in 32 KB chunks until Read returns 0; neither stream
			// is reset or closed.
			byte[] buffer = new byte[0x8000];
			int read;
			while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				output.Write(buffer, 0, read);
			}
		}

		public static byte[] GetBuffer(this MemoryStream s)
		{
			return s.GetBuffer();
		}

		public static int GetEnumCount(Type enumtype)
		{
			int result = 0;

			var vals = enumtype.GetFields();

			foreach (var v in vals)
			{
				// The enum's value__ instance field is not literal, so only named members are
				// counted, aliases included.
				if (v.IsLiteral) result++;
			}

			return result;
		}

		public static Type[] GetTypes(this Assembly asm)
		{
			return asm.GetTypes();
		}

		public static Type[] GetInterfaces(this Type o)
		{
			return o.GetInterfaces();
		}

		public static bool IsGenericType(this Type t)
		{
			return t.IsGenericType;
		}

		public static bool IsSubclassOf(this Type a, Type b)
		{
			return a.IsSubclassOf(b);
		}
	}
}
