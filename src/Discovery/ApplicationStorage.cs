/*
 * Manages the app's storage folders under the persistent data path: world data, settings and
 * cache. Constructing an instance sets the folder paths and moves world files over from an older
 * fixed location. World files are stored deflate-compressed, and GetWorldDataFileStream inflates
 * one into a temp file or a caller-supplied scratch stream that callers then read and write.
 * Static helpers wrap opening, copying, moving, deleting and sizing files, and several of them log
 * failures instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Ionic.Zip;
using Ionic.Zlib;
using SollaRio;

namespace Discovery {
		
	public class ApplicationStorage {

		/// <summary>
		/// Static, but it is assigned only in the constructor, so it stays empty until an instance
		/// exists.
		/// </summary>
		public static  string mWorldDataPath = string.Empty;
		public static  string mSettingsPath = string.Empty;
        public string mCachePath = string.Empty;

		public static string sPathDelimiter = "/";
        private string SAVEFILENAME = "stonecraft_state";
        private bool workOnTemp;

        public static string WorldDataPath {
            get {
                return mWorldDataPath;
            }
        }

        public static string CreateFileStructure( string folder ) {
            return string.Empty;
        }

        public static string FileVersion {
            get{
                return "1.7.0.0";
            }
        }

        /// <summary>
        /// Each folder path ends with the delimiter, so file names can be appended directly, as
        /// GetWorldDataFileStream does.
        /// </summary>
        public ApplicationStorage() {
            sPathDelimiter="/";

            mWorldDataPath = Path.GetFullPath( Application.persistentDataPath + sPathDelimiter + "WorldData" + sPathDelimiter );
            mSettingsPath  = Path.GetFullPath( Application.persistentDataPath + sPathDelimiter + "Settings" + sPathDelimiter );
            mCachePath     = Path.GetFullPath( Application.persistentDataPath + sPathDelimiter + "Cache" + sPathDelimiter );

            this.Move1_6FilesTo1_7Directory ();
        }
        
        /// <summary>
        /// Ensures the world folder exists, then moves matching files from a fixed older location
        /// into it, cutting the leading prefix from each name. Any exception, such as a missing old
        /// folder, stops the loop and only leaves its message in the debug string; files already
        /// moved stay where they were moved.
        /// </summary>
        public void Move1_6FilesTo1_7Directory() {

            try {

                if ( !Directory.Exists( mWorldDataPath ) ) {
                    Directory.CreateDirectory( mWorldDataPath );
                }

                string oldLocation = String.Empty;
                oldLocation = Path.GetFullPath( "data" +sPathDelimiter+ "data" +sPathDelimiter+ "com.rentaza.discovery" +sPathDelimiter+ "files" +sPathDelimiter+ ".config" +sPathDelimiter+ ".isolated-storage" +sPathDelimiter );

                string[] files = Directory.GetFiles( oldLocation , "WorldData\\*" );

                foreach ( string file in files ) {
                    string fn = Path.GetFileName( file ).Remove(0, "WorldData\\".Length );
                    ApplicationStorage.MoveFile( file, mWorldDataPath + sPathDelimiter + fn );
                }
            }
			catch ( Exception e ) {
                Game1.Instance.mDebugString = e.Message;
			}

        }

		/// <summary>
		/// Normalizes the path and creates its folder when missing, so even a read request creates
		/// the directory. The caller owns the returned stream and must close it.
		/// </summary>
		public static Stream GetFile ( string fileNameWithPath, FileMode fmode, FileAccess faccess ) {
            fileNameWithPath = Path.GetFullPath(fileNameWithPath);
            string dir = Path.GetDirectoryName(fileNameWithPath);

            // Make sure the directory exists before trying to access the file in it.
			if ( !Directory.Exists( dir ) ) {
				Directory.CreateDirectory ( dir );
			}
			
			return new FileStream(fileNameWithPath,fmode,faccess);
		}

        public static void Close ( Stream s ) {
            s.Close();
        }

        public static void CopyFile ( string sourceFile , string targetFile ) {    
            File.Copy ( sourceFile , targetFile );
        }

        /// <summary>
        /// Any existing target is deleted first because File.Move does not overwrite.
        /// </summary>
        public static void MoveFile ( string sourceFile , string targetFile ) {    
            if ( ApplicationStorage.ExistsFile( targetFile ) ) {
                File.Delete( targetFile );
            }
            File.Move ( sourceFile , targetFile );
        }

        public static bool ExistsFile ( string fileToCheck ) {
            return File.Exists ( fileToCheck );
        }

        /// <summary>
        /// Rewinds the source and deflates all of it into the target. leaveOpen keeps the target
        /// open after the deflater is disposed, and disposing it writes the final compressed block.
        /// </summary>
        public static bool CompressStream( Stream streamCompressed, Stream streamSource) {
            try {
                streamSource.Position = 0;
                using ( DeflateStream ds = new DeflateStream(streamCompressed, CompressionMode.Compress,true) ) {
                    Utilities.CopyStream(streamSource, ds);
                    ds.Flush();
                }
            }
            catch (Exception e) {
                Game1.Instance.DebugLog.LogError(e.Message,e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a memory stream when none is given, and the caller receives it through ref. Both
        /// streams are rewound only on success; after a failure the output may hold partial data.
        /// </summary>
        public static bool DecompressStream( Stream streamCompressed , ref Stream streamUncompressed ) {
            if ( streamUncompressed == null ) {
                streamUncompressed = new MemoryStream();
            }
            try {
                DeflateStream ds = new DeflateStream(streamCompressed, CompressionMode.Decompress);
                Utilities.CopyStream(ds, streamUncompressed);
            }
            catch (Exception e) {
                Game1.Instance.DebugLog.LogError (e.Message, e);
                return false;
            }
            streamUncompressed.Position = 0;
            streamCompressed.Position = 0;
            return true;
        }
        
        public bool GetWorldDataFileStream( string fileName, out Stream stream) {
            return this.GetWorldDataFileStream( fileName , out stream , null );
        }

        /// <summary>
        /// There are three outcomes. With no compressed file, a new empty temp file is returned.
        /// With workOnTemp set and a temp file present, that file is reopened. Otherwise the
        /// compressed file is inflated into the scratchpad or into a fresh temp file.
        /// </summary>
        public bool GetWorldDataFileStream( string fileName, out Stream stream, Stream scratchpad ) {
            string filenamecompressed     = mWorldDataPath+fileName;
            string filenametemp = mWorldDataPath+fileName + ".temp";

            if ( !File.Exists(filenamecompressed) ) {
                stream = GetFile(filenametemp, FileMode.Create, FileAccess.ReadWrite);
                return true;
            }

            if ( workOnTemp ) {
                if ( File.Exists(filenametemp) ) {
                    stream = GetFile(filenametemp, FileMode.Open, FileAccess.ReadWrite);
                    stream.Position = 0;
                    return true;
                }
            }

            // The compressed file is closed when this block exits, while the returned stream stays
            // open for the caller.
            using ( Stream compressedStream = GetFile(filenamecompressed, FileMode.Open, FileAccess.ReadWrite) ) {

                // new in 1.5.9 - we've optimized resource usage in mass allocation situations by using the scratchpad buffer
                if ( scratchpad != null ) {
                    stream = scratchpad;
                } 
                else {
                    stream = GetFile(filenametemp, FileMode.Create, FileAccess.ReadWrite);
                }
                
                if ( DecompressStream( compressedStream , ref stream ) ) {    
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// Removes the world's .dcdi and .dcda files; errors are logged, not thrown.
        /// </summary>
        public void DeleteWorld(string fileName, bool withTemp) {

            try {
                System.IO.File.Delete( mWorldDataPath + fileName + ".dcdi" );
                System.IO.File.Delete( mWorldDataPath + fileName + ".dcda" );
            } 
            catch (Exception e) {
                Game1.Instance.DebugLog.LogError(e.Message, e);
            }
        }

        public static void DeleteFile ( string fileName ) {
            try {
                System.IO.File.Delete( fileName );
            } 
            catch (Exception e) {
                Game1.Instance.DebugLog.LogError(e.Message, e);
            }
        }

        /// <summary>
        /// Combines the .dcdi file's last-write time with the size of both files in MiB; 1572864
        /// bytes give 1.500Mb. The escaped slashes keep a literal '/' instead of the culture's date
        /// separator, and a missing file throws here.
        /// </summary>
        public string GetWorldInfo( string fileName ) {
            FileInfo fi = new System.IO.FileInfo( mWorldDataPath + fileName + ".dcdi" );
            float bytes = fi.Length;
            DateTimeOffset lastMod = fi.LastWriteTime;

            fi = new System.IO.FileInfo( mWorldDataPath + fileName + ".dcda" );
            bytes += fi.Length;

            return " | " + lastMod.ToString("MM\\/dd\\/yyyy-h:mm:ss") + " | " + (bytes / (1024f*1024f)).ToString("F3") + "Mb";
        }

        /// <summary>
        /// Returns -1 instead of throwing when the file cannot be opened.
        /// </summary>
        public long GetFileSize( string filename ) {
            try {
                using ( Stream str = GetFile( filename, FileMode.Open, FileAccess.Read ) ) {
                    return str.Length;
                }
            }
            catch (Exception e) {
                Game1.Instance.DebugLog.LogError( e.Message, e);
                return -1;
            }
        }

        public bool DeleteCacheFilesSmart(string folder, int count ) {
        

            return true;
        }

		/// <summary>
		/// Sums the sizes of the folder's files, skipping any that report -1; a missing folder
		/// makes GetFiles throw.
		/// </summary>
		public long GetUsedCacheSize( string folder ) {	


            string[] cacheNames = System.IO.Directory.GetFiles(folder);

            long bytescache = 0;
            foreach (string cacheFile in cacheNames) {
                string cf = folder + sPathDelimiter + Path.GetFileName( cacheFile );
                long size = GetFileSize(cf);
                if ( size >= 0 ) {
                    bytescache += size;
                }
            }

            return bytescache;
		}

    }
}
