/*
 * Stores a named teleport point made of a time, the player's position and rotation, and a 512×256
 * RGBA screenshot kept as raw bytes, plus a texture built from those bytes. Set captures all of
 * these from the running game. Load and Save move them through a stream or a values dictionary,
 * and Activate returns the player to the stored place. Set and both Load methods rebuild
 * mScreenShot from the bytes through GetTextureFromScreenshot.
 */
using System;
using UnityEngine;
using System.IO;

namespace Discovery
{
    public class Portal
    {
        public Texture2D mScreenShot;
        public string mName;
        public Vector3 mPosition;
        public Vector3 mRotation;
        public float mMSec;
        /// <summary>
        /// Four bytes per pixel in row order, as ConvertColorArrayToByteArray lays them out.
        /// </summary>
        private byte[] mPixelData;

        int scWidth = 512;
        int scHeight = 256;
        public Portal()
        {
            mMSec = 0;
            mScreenShot = null;
            mPosition = Vector3.zero;
            mRotation = Vector3.zero;

            // Sized for exactly one RGBA screenshot; Load(Stream) replaces it with a block of the
            // same size.
            mPixelData = new byte[scWidth * scHeight * 4];
        }

        /// <summary>
        /// Negates z and flips the image vertically in place, swapping row i with row height-1-i
        /// through a one-row buffer. With 256 rows, 128 swaps pair row 0 with 255 through row 127
        /// with 128.
        /// </summary>
        internal void Convert1_6To1_7()
        {
            mPosition.z = -mPosition.z;
            byte[] line = new byte[scWidth * 4];
            for (int i = 0; i < scHeight / 2; i++)
            {
                Array.Copy(mPixelData, scWidth * (scHeight - 1 - i)*4, line, 0, line.Length);
                Array.Copy(mPixelData, scWidth * (i)*4, mPixelData, scWidth * (scHeight - 1 - i) * 4, line.Length);
                Array.Copy(line, 0, mPixelData, scWidth * (i) * 4, line.Length);
            }            
        }
        /// <summary>
        /// Each group of four bytes becomes a Color32, which converts to a Color with channels in
        /// 0..1, so 255 maps to 1.
        /// </summary>
        private Color[] ConvertByteArrayToColorArray(byte[] buffer)
        {
            Color[] array = new Color[buffer.Length / 4];
            for (int i = 0; i < buffer.Length; i += 4)
            {
                Color32 col = new Color32(buffer[i], buffer[i + 1], buffer[i + 2], buffer[i + 3]);
                array[i / 4] = col;
            }
            return array;
        }
        
        private byte[] ConvertColorArrayToByteArray(Color[] colBuffer)
        {
            byte[] array = new byte[colBuffer.Length * 4];
            for (int i = 0; i < colBuffer.Length; i++)
            {
                Color col = colBuffer[i];
                // Channels are rounded, so 0.999 becomes 255.
                array[i * 4 + 0] = (byte)Math.Round(col.r * 255);
                array[i * 4 + 1] = (byte)Math.Round(col.g * 255);
                array[i * 4 + 2] = (byte)Math.Round(col.b * 255);
                array[i * 4 + 3] = (byte)Math.Round(col.a * 255);
            }
            return array;
        }

        /// <summary>
        /// Captures the name, the terrain time and the player's position and rotation, reads the
        /// rendered save target's pixels as bytes, and rebuilds the texture from them.
        /// </summary>
        public void Set(string name)
        {
            mName = name;
            mMSec = Game1.Instance.Terrain.MSec;
            mPosition = Game1.Instance.Player.mPosition;
            mRotation = Game1.Instance.Player.mRotation;

            // The render is requested before SaveTarget's pixels are read on the next lines.
            Game1.Instance.RenderToTexture();
            Texture2D sc = Game1.Instance.SaveTarget;

            mPixelData = ConvertColorArrayToByteArray(sc.GetPixels());
            GetTextureFromScreenshot();            
        }

        private void GetTextureFromScreenshot()
        {
            // create the texture
            mScreenShot = new Texture2D(scWidth, scHeight);

            // set the pixels
            mScreenShot.SetPixels(ConvertByteArrayToColorArray(mPixelData));

            // apply
            mScreenShot.Apply();
        }

        /// <summary>
        /// Reads in a fixed order: name, time, position, rotation, then a pixel block the size of
        /// the current buffer, 512×256×4 = 524288 bytes.
        /// </summary>
        public void Load(Stream s)
        {
            mName = Discovery.SollaRio.StreamHelpers.ReadString(s);
            mMSec = Discovery.SollaRio.StreamHelpers.ReadFloat(s);
            mPosition = Discovery.SollaRio.StreamHelpers.ReadVector(s);
            mRotation = Discovery.SollaRio.StreamHelpers.ReadVector(s);
            
            // Read may return fewer bytes than requested, so the block is read until it is whole.
            mPixelData = Discovery.SollaRio.StreamHelpers.ReadBlock(s, mPixelData.Length);

            GetTextureFromScreenshot();
        }

        /// <summary>
        /// Uses the same keys as Save; each lookup receives the field's current value as its second
        /// argument.
        /// </summary>
        public void Load(TemplatesDatabase.ValuesDictionary portal)
        {
            mName = portal.GetValue<string>("Name", mName);
            mMSec = portal.GetValue<float>("Time", mMSec);
            mPosition = portal.GetValue<Vector3>("Position", mPosition);
            mRotation = portal.GetValue<Vector3>("Rotation", mRotation);
            mPixelData = portal.GetValue<byte[]>("Screen", mPixelData);

            GetTextureFromScreenshot();
        }

        public void Save(TemplatesDatabase.ValuesDictionary portal)
        {
            portal.SetValue<string>("Name", mName);
            portal.SetValue<float>("Time", mMSec);
            portal.SetValue<Vector3>("Position", mPosition);
            portal.SetValue<Vector3>("Rotation", mRotation);
            portal.SetValue<byte[]>("Screen", mPixelData);
        }

        /// <summary>
        /// Moves both the player data and its GameObject's transform to the stored position,
        /// restores the rotation, then flushes terrain loading.
        /// </summary>
        public void Activate()
        {
            Game1.Instance.Player.mPosition = mPosition;
            Game1.Instance.mPlayer.transform.position = mPosition;
            Game1.Instance.Player.mRotation = mRotation;
            Game1.Instance.Terrain.FlushTerrainLoad(false);
        }
    }
}
