/*
 * Reads and writes primitive values, strings, vectors, colours and integer arrays as raw bytes on
 * a Stream, and dumps a whole stream to a numbered file. Every reader gets its bytes through
 * ReadBlock, which rejects negative lengths and throws EndOfStreamException when the stream ends
 * before the block is complete. Strings and integer arrays carry a four-byte length prefix that
 * counts bytes, so each reader must start at the position where the matching writer started.
 * Single scalars go through BitConverter, while the array methods set the byte order themselves,
 * least significant byte first.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;
using SollaRio;

namespace Discovery.SollaRio
{
    class StreamHelpers
    {
        #region Helper Functions

        /// <summary>
        /// Counter added to dump file names by WriteStreamToFileStream; it is static, so numbering
        /// continues across every call in the process.
        /// </summary>
        static int fileID = 0;

        #region Deserialization

        public static int ReadInt32(System.IO.Stream mDataStream)
        {
            // BitConverter decodes in the machine's byte order, which matches WriteInt32 on the
            // same kind of machine.
            byte[] intArray = ReadBlock(mDataStream, 4);
            return BitConverter.ToInt32(intArray, 0);
        }

        public static void WriteInt32(System.IO.Stream mDataStream, int val)
        {
            byte[] byteArray = BitConverter.GetBytes(val);
            mDataStream.Write(byteArray, 0, byteArray.Length);
        }

        public static uint ReadUInt32(System.IO.Stream mDataStream)
        {
            byte[] intArray = ReadBlock(mDataStream, 4);
            return BitConverter.ToUInt32(intArray, 0);
        }

        public static void WriteUInt32(System.IO.Stream mDataStream, uint val)
        {
            byte[] byteArray = BitConverter.GetBytes(val);
            mDataStream.Write(byteArray, 0, byteArray.Length);
        }

        public static float ReadFloat(System.IO.Stream mDataStream)
        {
            byte[] floatArray = ReadBlock(mDataStream, 4);
            return BitConverter.ToSingle(floatArray, 0);
        }

        public static void WriteFloat(System.IO.Stream mDataStream, float val)
        {
            byte[] byteArray = BitConverter.GetBytes(val);
            mDataStream.Write(byteArray, 0, byteArray.Length);
        }

        /// <summary>
        /// Returns exactly len bytes from the current position or throws; a len of 0 gives an empty
        /// array on both paths.
        /// </summary>
        internal static byte[] ReadBlock(System.IO.Stream mDataStream, int len)
        {
            if (len < 0)
                throw new IOException("Invalid length prefix in stream.");

            // A seekable stream knows how much is left, so an oversized length prefix is rejected
            // before a buffer of that size is allocated.
            if (mDataStream.CanSeek)
            {
                if (len > mDataStream.Length - mDataStream.Position)
                    throw new EndOfStreamException();
                byte[] data = new byte[len];
                // A single Read may still deliver fewer bytes; ReadExactly reads until the block
                // is whole and throws EndOfStreamException at an early end.
                mDataStream.ReadExactly(data, 0, len);
                return data;
            }

            // A non-seekable stream cannot report what is left, so the block is gathered in chunks
            // of at most 81920 bytes and memory grows only as data arrives; a Read that returns 0
            // means the stream ended early.
            MemoryStream buffer = new MemoryStream();
            byte[] chunk = new byte[Math.Min(len, 81920)];
            int remaining = len;
            while (remaining > 0)
            {
                int read = mDataStream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
                if (read <= 0)
                    throw new EndOfStreamException();
                buffer.Write(chunk, 0, read);
                remaining -= read;
            }
            return buffer.ToArray();
        }

        public static string ReadString(System.IO.Stream mDataStream)
        {
            // The prefix counts UTF-8 bytes, not characters: "héllo" is written as 6 followed by
            // six bytes.
            int len = ReadInt32(mDataStream);
            byte[] byteArray = ReadBlock(mDataStream, len);

            return Encoding.UTF8.GetString(byteArray, 0, len);
        }

        public static void WriteString(System.IO.Stream mDataStream, string val)
        {
            byte[] byteArray = Encoding.UTF8.GetBytes(val);
            WriteInt32(mDataStream, byteArray.Length);

            mDataStream.Write(byteArray, 0, byteArray.Length);
        }

        public static UnityEngine.Vector3 ReadVector(System.IO.Stream mDataStream)
        {
            // Object initializer expressions run left to right, so the floats are read in x, y, z
            // order, matching WriteVector.
            return new UnityEngine.Vector3 { x = ReadFloat(mDataStream), y = ReadFloat(mDataStream), z = ReadFloat(mDataStream) };
        }

        public static void WriteVector(System.IO.Stream mDataStream, UnityEngine.Vector3 val)
        {
            WriteFloat(mDataStream, val.x);
            WriteFloat(mDataStream, val.y);
            WriteFloat(mDataStream, val.z);
        }

        public static UnityEngine.Color ReadColor(System.IO.Stream mDataStream)
        {
            var thisColor = new UnityEngine.Color();
            // Bytes come in alpha, red, green, blue order, and each is scaled from 0–255 to 0–1,
            // so 255 becomes 1.0.
            byte[] i = ReadBlock(mDataStream, 4);
            thisColor.a = i[0] / 255.0f;
            thisColor.r = i[1] / 255.0f;
            thisColor.g = i[2] / 255.0f;
            thisColor.b = i[3] / 255.0f;

            return thisColor;
        }

        public static UnityEngine.Color[] ReadColorArray(System.IO.Stream mDataStream, int length)
        {
            UnityEngine.Color[] colorArray = new UnityEngine.Color[length];
            // length colours take length * 4 bytes with no prefix; here each group of four is read
            // as red, green, blue, alpha through Color32 and converted to the 0–1 range.
            byte[] r = ReadBlock(mDataStream, length * 4);

            for (int i = 0; i < r.Length; i += 4)
            {
                colorArray[i / 4] = (UnityEngine.Color)new UnityEngine.Color32(r[i], r[i + 1], r[i + 2], r[i + 3]);
            }

            return colorArray;
        }

        public static int[] ReadInt32Array(System.IO.Stream mDataStream)
        {
            int len = ReadInt32(mDataStream);
            // The prefix counts bytes, not elements; bytes after the last full group of four are
            // consumed but dropped, so a prefix of 10 gives two ints.
            byte[] r = ReadBlock(mDataStream, len);

            int[] intVal = new int[r.Length / 4];
            for (int i = 0; i < intVal.Length; i++)
            {
                int j = 4 * i;
                // The value is built least significant byte first, whatever the machine's byte
                // order, matching WriteInt32Array.
                intVal[i] = (r[j + 3] << 24) + (r[j + 2] << 16) + (r[j + 1] << 8) + r[j + 0];
            }

            return intVal;
        }

        public static void WriteInt32Array(System.IO.Stream mDataStream, int[] val)
        {
            WriteInt32(mDataStream, 4 * val.Length);
            byte[] byteArray = new byte[4 * val.Length];
            for (int i = 0; i < val.Length; i++)
            {
                int j = 4 * i;
                byteArray[j + 0] = (byte)((val[i] >> 00) & 0xff);
                byteArray[j + 1] = (byte)((val[i] >> 08) & 0xff);
                byteArray[j + 2] = (byte)((val[i] >> 16) & 0xff);
                byteArray[j + 3] = (byte)((val[i] >> 24) & 0xff);
            }

            mDataStream.Write(byteArray, 0, byteArray.Length);
        }

        public static uint[] ReadUInt32Array(System.IO.Stream mDataStream)
        {
            int len = ReadInt32(mDataStream);
            byte[] r = ReadBlock(mDataStream, len);

            uint[] intVal = new uint[r.Length / 4];
            for (int i = 0; i < intVal.Length; i++)
            {
                int j = 4 * i;
                // Casting each byte to uint keeps the shifts unsigned, so values above
                // int.MaxValue come back intact.
                intVal[i] = ((uint)r[j + 3] << 24) + ((uint)r[j + 2] << 16) + ((uint)r[j + 1] << 8) + r[j + 0];
            }

            return intVal;
        }

        public static void WriteUInt32Array(System.IO.Stream mDataStream, uint[] val)
        {
            WriteInt32(mDataStream, 4 * val.Length);
            byte[] byteArray = new byte[4 * val.Length];
            for (int i = 0; i < val.Length; i++)
            {
                int j = 4 * i;
                byteArray[j + 0] = (byte)((val[i] >> 00) & 0xff);
                byteArray[j + 1] = (byte)((val[i] >> 08) & 0xff);
                byteArray[j + 2] = (byte)((val[i] >> 16) & 0xff);
                byteArray[j + 3] = (byte)((val[i] >> 24) & 0xff);
            }

            mDataStream.Write(byteArray, 0, byteArray.Length);
        }

        #endregion


        public static void WriteStreamToFileStream(string filename, string extension, System.IO.Stream source)
        {
            // The caller's position is restored in finally, so the dump leaves later reads
            // undisturbed even if copying throws; the source must support seeking.
            long temp = source.Position;

            // Filename "dump", extension "bin" and counter 3 give "dump3.bin"; FileMode.Create
            // overwrites an existing file, and the counter advances only after the file opens.
            FileStream saveStream = new FileStream(filename + fileID + "." + extension, FileMode.Create, FileAccess.Write);
            fileID++;
            try
            {
                source.Position = 0;
                global::SollaRio.Utilities.CopyStream(source, saveStream);
            }
            finally
            {
                saveStream.Close();

                source.Position = temp;
            }
        }
        #endregion
    }
}
