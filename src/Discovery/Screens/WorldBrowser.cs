/*
 * A paged browser screen for worlds: the constructor lays out a background, a preview frame,
 * visibility icons and buttons, and Draw shows the selected world's ID, author, version and
 * description, or a status message when no world is listed. Selection is one global index over all
 * worlds, split into pages of mPreloadWidth entries; mAvailableWorlds holds only the current page,
 * and AvailableWorldIndex maps the global index into it. Scrolling across a page boundary, or
 * changing the search mode, calls RetrieveWorldList to request the new page's index range. Request
 * callbacks share mActiveRequest and the mRefresh and mQuerying flags with Draw. Draw also removes
 * the Download and search-mode click handlers every frame and adds them back only in the branches
 * that show those buttons.
 */
using System;
using System.Collections.Generic;
using System.Net;



using System.Xml.XPath;
using SollaRio;
using ScreenSystem;
using UnityEngine;

using NWWorldSerialisation;

using Microsoft.Xna.Framework;
using System.IO;

namespace Discovery.Screens
{
	public class WorldBrowser : BaseScreen
	{
		private TextButton2D mDownload;

		private ScreenSystem.MenuButton2D mCloseButton;
		private Object2D mBackground;


		private float mRatio;
		private TextButton2D mChangeSearchMode;
		private TextButton2D mGOTOID;
		private TextButton2D mVisibilityMode;
		private TextButton2D mDebugTest;
		private MenuButton2D mOpenGalleryButton;



		private TextButton2D mPrevButton;
		private TextButton2D mNextButton;

		float mButtonSize = 0.04f;
		WorldMenu mParentMenu;

		Texture2D mWorldPreviewTexture;
		Object2D mWorldPreviewBorder;
		Object2D mWorldPreview;
		Object2D mLockedIcon;
		Object2D mPublicIcon;

		/// <summary>
		/// Pending file downloads, each keyed by file ID and size.
		/// </summary>
		List<FilePair> mFilesToLoad = new List<FilePair>();

		/// <summary>
		/// Files with their target name and open stream.
		/// </summary>
		List<FileNameStreamPair> mFilesToSave = new List<FileNameStreamPair>();

		/// <summary>
		/// The worlds of the current page only, at most mPreloadWidth entries, in page order.
		/// </summary>
		List<WorldInfo> mAvailableWorlds = new List<WorldInfo>();


		/// <summary>
		/// Position across all pages; page number is mGlobalWorldIndex / mPreloadWidth and the slot
		/// within the page is the remainder.
		/// </summary>
		int mGlobalWorldIndex = 0;
		int mPreloadWidth = 50;


		/// <summary>
		/// Maps the global index to a slot in mAvailableWorlds, clamping it to the last listed
		/// world and writing the clamp back. Example: global 73 with width 50 gives slot 23; with
		/// only 10 worlds listed the slot becomes 9 and the global index 59. With an empty list it
		/// returns -1, so callers may only index the list when it is non-empty.
		/// </summary>
		public int AvailableWorldIndex
		{
			get
			{
				int worldIndex = mGlobalWorldIndex % mPreloadWidth;
				if (worldIndex > mAvailableWorlds.Count - 1)
				{
					worldIndex = mAvailableWorlds.Count - 1;
					mGlobalWorldIndex = (mGlobalWorldIndex / mPreloadWidth) * mPreloadWidth + worldIndex;
					// An empty list on page 0 gives 0 * 50 + (-1) = -1, which is raised back to 0.
					if (mGlobalWorldIndex < 0)
						mGlobalWorldIndex = 0;
				}
				return worldIndex;
			}
		}



		/// <summary>
		/// Cleared by each request callback once its answer arrives.
		/// </summary>
		HttpWebRequest mActiveRequest = null;

		Vector3 mAnchor = Vector3.zero;

		float mTextSize = 1.25f;

		Color reqColor = new Color(0.0f, 1.0f, 0.0f);
		Color ansColor = new Color(0.3f, 0.3f, 1.0f);
		Color abortColor = new Color(1.0f, 0.0f, 0.0f);


		WorldBrowserSearchMode mCurrSearchMode = WorldBrowserSearchMode.SearchNone;
		internal WorldBrowserSearchMode CurrSearchMode
		{
			get { return mCurrSearchMode; }
		}

		/// <summary>
		/// Declared with new, so it hides any inherited member of the same name.
		/// </summary>
		new SamplerState mSamplerState;

		public WorldBrowser(WorldMenu parentMenu, Texture tex)
			: base()
		{
			// Text size follows the safe vertical ratio so labels scale with the usable screen
			// height.
			mTextSize = 1.25f * mSafeRatioY;

			mParentMenu = parentMenu;
			// Aspect ratio, used below to set height = width * mRatio so icons and round buttons
			// stay square on screen.
			mRatio = (float)Screen.width / Screen.height;
			mScreenObjects = new List<ScreenObject2D>();

			mBackground = new Object2D(0.5f, 0.5f, 0.0f, tex);
			mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
			mBackground.DiffuseColor = ColorExt.BurlyWood;
			mBackground.TilesX = 2;
			mBackground.TilesY = 2;
			mBackground.ActiveTileX = 1;
			mBackground.ActiveTileY = 0;


			mWorldPreviewBorder = new Object2D(0.2f, 0.19f, 0.0f, tex);
			mWorldPreviewBorder.Position = new Vector3(0.5f, 0.6f, 0.0f);
			mWorldPreviewBorder.Width = 0.5f;
			mWorldPreviewBorder.Height = mWorldPreviewBorder.Width * mRatio / 2.0f;
			// The later assignments win, so the frame ends up 0.325 by 0.28 whatever the aspect
			// ratio.
			mWorldPreviewBorder.Width = 0.325f;
			mWorldPreviewBorder.Height = 0.28f;
			mWorldPreviewBorder.DiffuseColor = ColorExt.BurlyWood;
			mWorldPreviewBorder.BillboardTexture = mBackground.BillboardTexture;
			mWorldPreviewBorder.TilesX = 8;
			mWorldPreviewBorder.TilesY = 8;
			mWorldPreviewBorder.ActiveTileX = 3;
			mWorldPreviewBorder.ActiveTileY = 3;

			mWorldPreview = new Object2D(0.2f, 0.19f, 0.0f, tex);
			mWorldPreview.Position = mWorldPreviewBorder.Position;
			mWorldPreview.Width = 0.275f;
			mWorldPreview.Height = 0.23f;
			// Overrides the 0.23 above. For a 16:9 screen, 0.275 * 1.778 / 2 gives about 0.244.
			mWorldPreview.Height = mWorldPreview.Width * mRatio / 2.0f;
			mWorldPreview.DiffuseColor = ColorExt.BurlyWood;
			mWorldPreview.TilesX = 2;
			mWorldPreview.TilesY = 2;
			mWorldPreview.ActiveTileX = 1;
			mWorldPreview.ActiveTileY = 0;



			mLockedIcon = new Object2D(0.1f, 0.1f, 0.0f, tex);
			mLockedIcon.Position = mWorldPreview.Position + new Vector3(0.225f, 0.15f, 0.1f);
			mLockedIcon.Width = 0.04f;
			mLockedIcon.Height = mLockedIcon.Width * mRatio;
			mLockedIcon.DiffuseColor = ColorExt.White;
			mLockedIcon.TilesX = 8;
			mLockedIcon.TilesY = 8;
			mLockedIcon.ActiveTileX = 2;
			mLockedIcon.ActiveTileY = 3;
			mLockedIcon.Alpha = 0.75f;

			mPublicIcon = new Object2D(0.1f, 0.1f, 0.0f, tex);
			// Shares the locked icon's spot; Draw shows only one of the two, chosen by the world's
			// visibility.
			mPublicIcon.Position = mLockedIcon.Position;
			mPublicIcon.Width = 0.04f;
			mPublicIcon.Height = mPublicIcon.Width * mRatio;
			mPublicIcon.DiffuseColor = ColorExt.White;
			mPublicIcon.TilesX = 8;
			mPublicIcon.TilesY = 8;
			mPublicIcon.ActiveTileX = 0;
			mPublicIcon.ActiveTileY = 3;
			mPublicIcon.Alpha = 0.75f;

			float biasSX = 0.4f;

			mChangeSearchMode = new TextButton2D(biasSX * mBackground.Width * 0.5f, 0.05f, 0.0f, tex);
			// Left empty here.
			mChangeSearchMode.Text = string.Empty;
			mChangeSearchMode.Size = mTextSize;
			mChangeSearchMode.ActiveTileX = 0;
			mChangeSearchMode.ActiveTileY = 4;
			mChangeSearchMode.Position = new Vector3(0.35f, 0.23f, 0);
			mChangeSearchMode.Clicked += new EventHandler(mChangeSearchMode_Clicked);
			mScreenObjects.Add(mChangeSearchMode);

			mDebugTest = new TextButton2D(biasSX * mBackground.Width * 0.5f, 0.05f, 0.0f, tex);
			mDebugTest.Text = "Debug";
			mDebugTest.Size = mTextSize;
			mDebugTest.ActiveTileX = 0;
			mDebugTest.ActiveTileY = 4;
			mDebugTest.Position = new Vector3(0.05f, 0.05f, 0);
			// Not added to mScreenObjects, so the button loop in Draw never reaches it.
			mDebugTest.Clicked += new EventHandler(mDebugTest_Clicked);


			mGOTOID = new TextButton2D(biasSX * mBackground.Width * 0.5f, 0.05f, 0.0f, tex);
			mGOTOID.Text = "Goto ID";
			mGOTOID.Size = mTextSize;
			mGOTOID.ActiveTileX = 0;
			mGOTOID.ActiveTileY = 4;
			mGOTOID.Position = new Vector3(0.35f, 0.12f, 0);
			mGOTOID.Clicked += new EventHandler(mGOTOID_Clicked);
			mScreenObjects.Add(mGOTOID);


			mDownload = new TextButton2D(biasSX * mBackground.Width * 0.5f, 0.05f, 0.0f, tex);
			mDownload.Text = "Download";
			mDownload.Size = mTextSize;
			mDownload.ActiveTileX = 0;
			mDownload.ActiveTileY = 4;
			mDownload.Position = new Vector3(0.65f, 0.23f, 0);
			mDownload.Clicked += new EventHandler(mDownload_Clicked);
			mScreenObjects.Add(mDownload);

			mVisibilityMode = new TextButton2D(biasSX * mBackground.Width * 0.5f, 0.05f, 0.0f, tex);
			mVisibilityMode.Text = "Visibility";
			mVisibilityMode.Size = mTextSize;
			mVisibilityMode.ActiveTileX = 0;
			mVisibilityMode.ActiveTileY = 4;
			mVisibilityMode.Position = new Vector3(0.65f, 0.12f, 0);
			mVisibilityMode.Clicked += new EventHandler(mVisibilityMode_Clicked);
			mScreenObjects.Add(mVisibilityMode);



			// Also kept out of mScreenObjects; the button loop in Draw does not draw it.
			mCloseButton = new MenuButton2D(0.05f, 0.05f, 0.0f, tex);
			mCloseButton.Position = new Vector3(0.90f, 0.15f, 0);
			mCloseButton.DiffuseColor = ColorExt.Red;
			mCloseButton.Height = mCloseButton.Width * mRatio;
			mCloseButton.TilesX = 2;
			mCloseButton.TilesY = 2;
			mCloseButton.ActiveTileX = 1;
			mCloseButton.ActiveTileY = 0;
			mCloseButton.Clicked += new EventHandler(mCloseButton_Clicked);



			float diam = 0.075f;


			mOpenGalleryButton = new MenuButton2D(diam * 0.75f, diam * 0.75f, 0, tex);
			mOpenGalleryButton.Position = new Vector3(0.125f, mWorldPreview.Position.y, 0);
			mOpenGalleryButton.DiffuseColor = ColorExt.White;
			mOpenGalleryButton.Height = mOpenGalleryButton.Width * mRatio;
			mOpenGalleryButton.TilesX = 8;
			mOpenGalleryButton.TilesY = 8;
			mOpenGalleryButton.ActiveTileX = 1;
			mOpenGalleryButton.ActiveTileY = 3;
			mOpenGalleryButton.Clicked += new EventHandler(mOpenGalleryButton_Clicked);
			mScreenObjects.Add(mOpenGalleryButton);


			mPrevButton = new TextButton2D(diam, diam, 0.0f, tex);
			mPrevButton.Position = new Vector3(0.125f, 0.175f, 0);
			mPrevButton.Text = "<";
			mPrevButton.Size = diam * 20.0f * mSafeRatioY;
			mPrevButton.DiffuseColor = ColorExt.BurlyWood;
			mPrevButton.Height = mPrevButton.Width * mRatio;
			mPrevButton.TilesX = 2;
			mPrevButton.TilesY = 2;
			mPrevButton.ActiveTileX = 1;
			mPrevButton.ActiveTileY = 0;
			mPrevButton.Alpha = 0.5f;
			// Both arrows share one handler, which tells them apart by the sender.
			mPrevButton.Clicked += new EventHandler(mScrollButton_Clicked);
			mScreenObjects.Add(mPrevButton);

			mNextButton = new TextButton2D(diam, diam, 0.0f, tex);
			mNextButton.Position = new Vector3(0.875f, 0.175f, 0);
			mNextButton.Text = ">";
			mNextButton.Size = diam * 20.0f * mSafeRatioY;
			mNextButton.DiffuseColor = ColorExt.BurlyWood;
			mNextButton.Height = mNextButton.Width * mRatio;
			mNextButton.TilesX = 2;
			mNextButton.TilesY = 2;
			mNextButton.ActiveTileX = 1;
			mNextButton.ActiveTileY = 0;
			mNextButton.Clicked += new EventHandler(mScrollButton_Clicked);
			mScreenObjects.Add(mNextButton);

			mAnchor = mBackground.Position + new Vector3(0.0f, -0.05f, 0.0f);

			// Run once after every object exists, so the layout starts matched to the screen.
			RepositionScreenObjectsSafe(true);
		}

		void mOpenGalleryButton_Clicked(object sender, EventArgs e)
		{
			// Opens the gallery page under the connection manager's server address in an external
			// browser.
			AppSettings.OpenWebBrowser(Game1.Instance.mConnectionManager.ServerAdress + "gallery.html");
		}

		void mDebugTest_Clicked(object sender, EventArgs e)
		{
			long test = Game1.Instance.mAppStorage.GetUsedCacheSize("Cache");
			Game1.Instance.mAppStorage.DeleteCacheFilesSmart("Cache", 2);
		}

		/// <summary>
		/// Runs the base layout for the registered objects, then places the background, which is
		/// kept out of mScreenObjects.
		/// </summary>
		internal override void RepositionScreenObjectsSafe(bool resize)
		{
			base.RepositionScreenObjectsSafe(resize);

			RepositionScreenObjectSafe(mBackground, true);
		}



		#region WebRequest



		/// <summary>
		/// One listed world as shown by Draw; mVisibility is compared with EWorldVisibility.PUBLIC
		/// and mVersion with EWorldVersion.
		/// </summary>
		class WorldInfo
		{
			public int mFileID;
			public int mFileSize;
			public string mWorldDescription;
			public int mVisibility;
			public int mVersion;
			public string mAuthor;

			public WorldInfo(int fileID, int fileSize, string desc, int vis, int version, string author)
			{
				mFileID = fileID;
				mFileSize = fileSize;
				mWorldDescription = desc;
				mVisibility = vis;
				mVersion = version;
				mAuthor = author;
			}
		}

		class FilePair
		{
			int mFileID;

			public int FileID
			{
				get { return mFileID; }
			}
			int mFileSize;

			public int FileSize
			{
				get { return mFileSize; }
			}


			public FilePair(int fileID, int fileSize)
			{
				mFileID = fileID;
				mFileSize = fileSize;
			}
		}

		class FileNameStreamPair
		{
			int mFileID;

			public int FileID
			{
				get { return mFileID; }
			}
			string mFileName;

			public string FileName
			{
				get { return mFileName; }
			}
			Stream mFileStream;

			public Stream FileStream
			{
				get { return mFileStream; }
			}

			public FileNameStreamPair(int fileID, string fileName, Stream fileStream)
			{
				mFileID = fileID;
				mFileName = fileName;
				mFileStream = fileStream;
			}
		}


		/// <summary>
		/// Restores the 2x2 tile layout set in the constructor. With no texture, Draw skips the
		/// preview and shows only the border.
		/// </summary>
		private void ClearPreviewImage()
		{
			mWorldPreview.BillboardTexture = null;
			mWorldPreview.TilesX = 2;
			mWorldPreview.TilesY = 2;
			mWorldPreview.ActiveTileX = 1;
			mWorldPreview.ActiveTileY = 0;
			return;
		}

		private void SetWorldPreview()
		{
			Debug.LogError("NotFinished");
			return;
		}







		#endregion

		/// <summary>
		/// Removes this screen from the InputSimplifier screen stack.
		/// </summary>
		private void mCloseButton_Clicked(object sender, EventArgs e)
		{
			InputSimplifier.Instance.PopCurrent();
		}



		/// <summary>
		/// Clears the overlay text and the active request, then sets mRefresh.
		/// </summary>
		void GetWorldListCallBack(IAsyncResult result)
		{
			string ansString = "1;Exception;";

			InputSimplifier.Instance.OverlayText.Text = null;
			mActiveRequest = null;

			mRefresh = true;
		}
		void GetWorldList(int account, int fileid, int startIndex, int endIndex)
		{
		}

		bool mRefresh = false;
		bool mQuerying = false;



		#region Visibility
		/// <summary>
		/// Clears the overlay text and the active request; unlike the world list callback, it
		/// leaves mRefresh unchanged.
		/// </summary>
		void GetWorldVisibilityCallBack(IAsyncResult result)
		{
			string ansString = "1;Exception;";

			InputSimplifier.Instance.OverlayText.Text = null;
			mActiveRequest = null;

		}
		void RequestWorldVisibility(int worldid, int visibility)
		{
		}


		#endregion

		#region PreloadWorlds

		public void RetrieveWorldList()
		{
			//safety routine:
			Game1.Instance.mAppStorage.DeleteCacheFilesSmart("Cache", 10000);

			// Requests the whole page holding the current index. Example: global 73 with width 50
			// asks for 50 up to 100.
			int startIndex = (mGlobalWorldIndex / mPreloadWidth) * mPreloadWidth;
			int endIndex = startIndex + mPreloadWidth;

			SetWorldPreview();



			switch (mCurrSearchMode)
			{
				// SearchNone and SearchOwn both filter by the signed-in account; SearchAll passes
				// -1 to request every account's worlds.
				case (WorldBrowserSearchMode.SearchNone):
				case (WorldBrowserSearchMode.SearchOwn):
					GetWorldList(Game1.Instance.mConnectionManager.AccountID, -1, startIndex, endIndex);
					break;
				case (WorldBrowserSearchMode.SearchAll):
					GetWorldList(-1, -1, startIndex, endIndex);
					break;
				default:
					GetWorldList(Game1.Instance.mConnectionManager.AccountID, -1, startIndex, endIndex);
					break;

			}




		}



		private void DownloadWorldFilesCallBack(IAsyncResult result)
		{
			string ansString = "1;Exception;";

			mActiveRequest = null;
		}
		public void DownloadWorldFiles(int fileid)
		{
		}

		private void mDownload_Clicked(object sender, EventArgs e)
		{
			Debug.LogError("NotFinished");
		}
		#endregion

		#region GOTO ID

		/// <summary>
		/// Runs when the numeric keyboard closes. A number that parses requests that file ID with
		/// no account filter over the first page range; other input is ignored.
		/// </summary>
		private void vk_Closed(object sender, EventArgs e)
		{
			VirtualKeyboard vk = Game1.Instance.Keyboard;
			int ID = -1;
			bool suc = Int32.TryParse(vk.Input, out ID);
			if (suc)
			{
				GetWorldList(-1, ID, 0, 50);
			}

			// Unsubscribes itself so a later keyboard use does not call this again. A fresh
			// delegate still removes the old one, because delegates compare equal by target and
			// method.
			vk.Closed -= new EventHandler(vk_Closed);
		}
		private void mGOTOID_Clicked(object sender, EventArgs e)
		{
			VirtualKeyboard vk = Game1.Instance.Keyboard;
			// The keyboard is configured and the handler attached before the screen is pushed, so
			// the close event cannot be missed.
			vk.IsNumeric = true;
			vk.Input = string.Empty;
			vk.MaxLength = 16;
			vk.Closed += new EventHandler(vk_Closed);
			InputSimplifier.Instance.PushScreen(vk);
		}
		#endregion


		/// <summary>
		/// Flips the current world between visibility 0 and 1; any value other than 0 counts as set
		/// and is switched to 0. This indexes the list without a check; Draw hides and disables the
		/// button when the list is empty.
		/// </summary>
		private void mVisibilityMode_Clicked(object sender, EventArgs e)
		{
			WorldInfo wi = mAvailableWorlds[AvailableWorldIndex];
			if (wi.mVisibility == 0)
				RequestWorldVisibility(wi.mFileID, 1);
			else
				RequestWorldVisibility(wi.mFileID, 0);

		}

		#region Button Callbacks
		private void mChangeSearchMode_Clicked(object sender, EventArgs e)
		{
			// Any mode other than SearchAll, including the starting SearchNone, switches to
			// SearchAll, and SearchAll switches to SearchOwn. After the first click the button
			// alternates between those two.
			switch (mCurrSearchMode)
			{
				default:
					mCurrSearchMode = WorldBrowserSearchMode.SearchAll;
					break;
				case WorldBrowserSearchMode.SearchAll:
					mCurrSearchMode = WorldBrowserSearchMode.SearchOwn;
					break;
			}
			RetrieveWorldList();
		}
		private void mScrollButton_Clicked(object sender, EventArgs e)
		{
			TextButton2D but = (TextButton2D)sender;


			//Determine if we need Additional worlds.

			int currPage = mGlobalWorldIndex / mPreloadWidth;

			if (but == mPrevButton && mGlobalWorldIndex > 0)
			{
				mGlobalWorldIndex--;
			}

			if (but == mNextButton)
			{
				// Advances only while a later world sits on this page, or the page is full
				// (mPreloadWidth entries) and the next page may hold more. Example: at global 49
				// on a full page the index moves to 50 and the page changes.
				if (AvailableWorldIndex < mAvailableWorlds.Count - 1 || mAvailableWorlds.Count == mPreloadWidth)
					mGlobalWorldIndex++;
			}




			int newPage = mGlobalWorldIndex / mPreloadWidth;
			// Crossing a page boundary, such as 50 back to 49, fetches the other page; otherwise
			// only the preview is updated.
			if (newPage != currPage)
			{
				RetrieveWorldList();
			}
			else
			{
				SetWorldPreview();
			}

		}
		#endregion


		void QueryingPreviewFinishedHandler(Stream file, string fname)
		{
			Debug.LogError("NotFinished");
		}




		public override void Update(float msec)
		{

		}

		public override void Draw()
		{
			// Both handlers are detached every frame and re-attached below only where their
			// buttons are drawn. Removing a handler that is not attached has no effect.
			mDownload.Clicked -= mDownload_Clicked;
			mChangeSearchMode.Clicked -= mChangeSearchMode_Clicked;
			// Visibility can only be changed from the own-worlds views and for a listed world, so
			// the button is hidden and disabled when browsing all worlds or when none is listed.
			if (mCurrSearchMode == WorldBrowserSearchMode.SearchAll || mAvailableWorlds.Count == 0)
			{
				mVisibilityMode.Enabled = false;
				mVisibilityMode.Visible = false;
			}
			else
			{
				mVisibilityMode.Enabled = true;
				mVisibilityMode.Visible = true;
			}


			mBackground.Draw();


			mWorldPreviewBorder.Draw();
			if (mAvailableWorlds.Count > 0)
			{
				// Placeholder shown if AvailableWorldIndex still falls outside the list; the empty
				// catch keeps the placeholder instead of throwing.
				WorldInfo wi = new WorldInfo(0, 0, "ERROR", 1, 1, "NONE");
				try
				{
					wi = mAvailableWorlds[AvailableWorldIndex];
				}
				catch
				{

				}
				mDownload.Clicked += new EventHandler(mDownload_Clicked);
				mChangeSearchMode.Clicked += new EventHandler(mChangeSearchMode_Clicked);

				//draw the preview image
				if (mWorldPreview.BillboardTexture != null)
				{
					mWorldPreview.Draw();
				}


				if (wi.mVisibility == (int)EWorldVisibility.PUBLIC)
				{
					mVisibilityMode.Text = "Public";
					mPublicIcon.Draw();
				}
				else
				{
					mVisibilityMode.Text = "Private";
					mLockedIcon.Draw();
				}


				// Every entry is cast to MenuButton2D, so objects added to mScreenObjects must be
				// of that type.
				foreach (MenuButton2D mb in mScreenObjects)
					mb.Draw();


				//Title
				InputSimplifier.DrawStringInternal("Browse Worlds", new Vector3(0, 0.8f * mSafeRatioY, 0), 1, 2.0f * mSafeRatioY * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, ColorExt.White);

				//Desc
				float offsetFromBottom = -0.36f;
				string versionDesc = "1.4.0.0";
				switch (wi.mVersion)
				{
					case (int)EWorldVersion.Release:
						break;
					case (int)EWorldVersion.Telrolia:
						versionDesc = "1.5.0.0";
						break;
					default:
						versionDesc = "unknown :" + wi.mVersion + ":";
						break;
				}
				InputSimplifier.DrawStringInternal("ID (" + wi.mFileID + ") by (" + wi.mAuthor + ") - Version (" + versionDesc + ")", new Vector3(0, offsetFromBottom * mSafeRatioY, 0), 1, 0.75f * mSafeRatioY, InputSimplifier.Instance.MainStyle, ColorExt.White);

				//Long Desc
				InputSimplifier.DrawStringInternal(wi.mWorldDescription, new Vector3(0, -0.19f * mSafeRatioY, 0), 1, 1.4f * mSafeRatioY * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, ColorExt.Wheat);

			}
			else
			{
				// While a query runs, only the connecting message is shown and the search-mode
				// handler stays detached.
				if (mQuerying == true)
				{
					InputSimplifier.DrawStringInternal("...Connecting Server...", new Vector3(0, 0.8f * mSafeRatioY, 0), 1, 2.0f * mSafeRatioY * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, ColorExt.White);
				}
				else
				{
					mChangeSearchMode.Clicked += new EventHandler(mChangeSearchMode_Clicked);
					InputSimplifier.DrawStringInternal("No World Available", new Vector3(0, 0.8f * mSafeRatioY, 0), 1, 2.0f * mSafeRatioY * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, ColorExt.White);
					mChangeSearchMode.Draw();
					mGOTOID.Draw();
					// The back arrow is offered only past index 0, so the user can return from an
					// empty later page.
					if (mGlobalWorldIndex > 0)
						mPrevButton.Draw();
				}
			}
		}


		internal override void Select()
		{

		}

		internal override void Back()
		{
			base.Back();
		}


		/// <summary>
		/// SearchNone is the starting mode and is requested the same way as SearchOwn.
		/// </summary>
		internal enum WorldBrowserSearchMode
		{
			SearchNone = -1,
			SearchOwn = 0,
			SearchAll = 1,
		}
	}
}
