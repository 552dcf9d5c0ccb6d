/*
 * Exposes a string design property that holds either a file path or free text, and converts it to
 * and from XML. A static destination directory, set through DestinationFileName and shared by
 * every instance, makes saved paths under it relative and turns relative paths back into full ones
 * on read. On read, each non-empty value not marked as text goes through CheckFile, which loops
 * until the file exists, the user picks another, or the load is ignored or aborted. The Value
 * setter can ask the user through WarningBox when the design rejects a value, except while
 * deserializing.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Design;
using LogotypeLib;
using ExtendedInterface.Localization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PritaRo.TitleProperties
{
	///<summary>ե̾ϳְѥƥ<BR></summary>
	public class TitlePropertySpecFileName: TitlePropertySpec
	{
		///<summary>ѥե̾<BR></summary>
		private static string s_destinationFileName = "";
		///<summary>ѥǥ쥯ȥ<BR></summary>
		private static string s_destinationDir = "";

		///<summary>ѥե̾¸ޤ<BR></summary>
		///<returns>ǥХå¸ե̾顼<BR></returns>
		public static string DestinationFileName
		{
			get { return TitlePropertySpecFileName.s_destinationFileName; }
			set 
			{
				// Null or empty clears both the file name and the shared directory.
				if(string.IsNullOrEmpty(value))
				{
					s_destinationFileName = string.Empty;
					s_destinationDir = string.Empty;
					return;
				}

				TitlePropertySpecFileName.s_destinationFileName = value;
				string root = Path.GetPathRoot(s_destinationFileName);

				// For a root alone, such as "C:\", GetDirectoryName gives nothing. The root is
				// then used without its trailing separator, and the separator is put back below,
				// giving "C:\" again.
				s_destinationDir = Path.GetDirectoryName(TitlePropertySpecFileName.s_destinationFileName);
				if(string.IsNullOrEmpty(s_destinationDir))
				{
					if(!string.IsNullOrEmpty(root))
					{
						s_destinationDir = root.TrimEnd(Path.DirectorySeparatorChar);
					}	
				}
				// A trailing separator is added, so StartsWith in SerializeValue matches only whole
				// directory names. For "C:\a\b.txt" the result is "C:\a\". A plain file name
				// leaves the directory empty, which turns off making paths relative.
				if(!string.IsNullOrEmpty(s_destinationDir))
				{
					s_destinationDir = s_destinationDir + Path.DirectorySeparatorChar;
				}
			}
		}

		///<summary>ǥХꥪץǥ쥯ȥ μ<BR></summary>
		///<returns>ǥХåǥ쥯ȥ<BR></returns>
		public static string DestinationDir
		{
			get { return TitlePropertySpecFileName.s_destinationDir; }
		}


		///<summary>ʸѴξǻȤޥ<BR></summary>
		private const string isTextXMLAttrStr = "text";
		///<summary>ե 饹åɡե ݻ륹ȥ<BR></summary>
		private string _filter;

		/// <summary>
		/// True only while DeserializeValue runs; the Value setter then rethrows instead of asking
		/// the user.
		/// </summary>
		private bool IsDeserialization;

		/// <summary>
		/// Window flags cast to MessageBoxOptions in CheckFile, making the dialog topmost,
		/// foreground and system modal.
		/// </summary>
		private const int MB_SYSTEMMODAL = 0x00001000;
		private const int MB_SETFOREGROUND = 0x00010000;
		private const int MB_TOPMOST = 0x00040000;

		///<summary>%ե̾ϳְѥƥ 饹Υȥ饯<BR></summary>
		public TitlePropertySpecFileName(TitleRegionBase region, MELVETROPropertyInfo info, bool loadSubProperties)
			: base(region, info, loadSubProperties)
		{
			// extra ե READ,WRITEץ, COM3TXTդե륿ȤĤ
			_filter = (string)info.extra;

			// info.extra is the file dialog filter string. It becomes a
			// TitleFileNameFilterAttribute placed ahead of the base attributes and is reused by
			// the OpenFileDialog in CheckFile.
			ArrayList al = new ArrayList();
			al.Add(new TitleFileNameFilterAttribute(_filter));
			if(Attributes != null)
				al.AddRange(Attributes);
			Attributes = (Attribute[])al.ToArray(typeof(Attribute));
		}

		///<summary>ƥ #ե #ǥ쥯ȥ̾ <DL>
		/// <DT>Ϣ³Ͷ:
		/// <DD><A href="PritaRo.FileDir"><CODE>FileDir</CODE></A>
		/// <DT>:
		/// <DD>String<BR>
		///</DL></summary>
		protected override UITypeEditor InternalGetEditor()
		{
			//WRITEGETեULƤǤ뤿<BR>
			return new TitleFileNameEditor();
		}

		///<summary>%֤ͤԥƥؤ <DL>
		/// <DT>%ëü
		/// <DD>String<BR>
		///</DL></summary>
		public override object Value
		{
			get{ return Region.Design.get_Prop(Index); }
			set
			{
				// A failure whose HRESULT is WarningBox.HWarningResult is shown to the user
				// outside deserialization. Any other failure, or any failure while
				// IsDeserialization is set, propagates. Unless the user answers Yes, the property
				// is cleared to an empty string.
				try
				{
					Region.Design.set_Prop(Index, value);
				}
				catch(Exception ex)
				{
					if( IsDeserialization || (Marshal.GetHRForException(ex) != WarningBox.HWarningResult) )
						throw;
					if(DialogResult.Yes != WarningBox.Show(ex, Region.Design.name))
						Region.Design.set_Prop(Index, string.Empty);
				}
				
			}
		}

		///<summary>ե̾б뤫ɤäƤ˽ʤбΤ<BR></summary>
		///<param name="str">ե̾ơƥ<BR></param>
		public static bool IsFileSpec(string str)
		{
			
			try
			{
				// Empty counts as a file spec, so SerializeValue writes no text marker for it.
				if (string.IsNullOrEmpty(str))
					return true;
				// QODE25253 оݥե̾ʸС͵֤ͤ<BR>
				if (str.IndexOfAny(Path.GetInvalidPathChars()) != -1)
					return false;

				// A colon is accepted only at index 1, as after a drive letter: "C:\x" passes,
				// while "a:b" or "C:\x:y" returns false. A string that passes is a file spec only
				// if it has a root or a directory part, so a bare "b.txt" counts as text.
				int pos = -1;
				do
				{
					// : ʣΤǡʬ;äƤ
					pos = str.IndexOf(':', pos + 1);
					if (pos != -1 && pos != 1)
						return false;

				} while (pos != -1);
				// ǥ쥯ȥͭե̾Ϥɤޤ
				return !string.IsNullOrEmpty(Path.GetPathRoot(str)) || !string.IsNullOrEmpty(Path.GetDirectoryName(str));
			}    
			catch
			{
			}
		
			// Reached when a path helper throws, which also yields false.
			return false;
		}

		///<summary>%ե̾ 줬ǽˤɤʤϤǤ<BR></summary>
		///<param name="value">OBJECTơǤ<BR></param>
		///<param name="saveTask">Ǥϡtrue<BR></param>
		///<returns>ɤ<BR></returns>
		protected override bool NeedSave(object value, bool saveTask, bool saveAllProperty)
		{
			// Checks run in order. Task saves skip non-task properties, and dummies are never
			// saved. Sub-properties or saveAllProperty force a save. An empty value is dropped
			// except when saving a task.
			string currentValue = value.ToString() ?? string.Empty;
			
			if(saveTask && !IsTask)			// taskӥǥΤߥ쥯٥ȥ뤿
				return false;				// :0403 // ְۤʬΤߤChangedޥեۤ // Changed
			if(IsDummy)
				return false;
			if(SubpropertiesPresent)
				return true;

			if(saveAllProperty)
				return true;
			
			// bug 22562 Ƥ»ܤޥݥƥΥǥեǤʤб
					// Ǥ̤¸ʤ<BR>
			if(currentValue == String.Empty && !saveTask)
				return false;

			return true;
		}

		///<summary>Ƥ륤󥿥ե ᥽åɡ Ǥɤ߽񤭤뤫<BR></summary>
		///<param name="xmlWr">XmlWriter ꥪ֥<BR></param>
		public override void SerializeValue(XmlWriter xmlWr, object value)
		{
			// Example with DestinationDir "C:\a\": "C:\a\sub\x.png" is written as "sub\x.png". A
			// value that is not a file spec is written unchanged, with text="1" added so ReadTask
			// will not treat it as a path.
			string result = value.ToString();
			bool isFileName = IsFileSpec(result);
			//Ž ɥ쥯ȥݻ
			if(!string.IsNullOrEmpty(TitlePropertySpecFileName.s_destinationDir))
			{
				if(isFileName && result.StartsWith(TitlePropertySpecFileName.s_destinationDir))
				   result = result.Remove(0, TitlePropertySpecFileName.s_destinationDir.Length);
			}

			if(!isFileName)
				xmlWr.WriteAttributeString(isTextXMLAttrStr, XmlConvert.ToString(1));
			xmlWr.WriteAttributeString(valueXMLAttrStr, result);
		}

		public static string ReadTask(XmlTextReader xmlRd, out bool isText)
		{
			// The text attribute counts only when it equals "1", and a missing value attribute
			// reads as empty. A non-empty, non-text value is joined to DestinationDir, so
			// "sub\x.png" becomes "C:\a\sub\x.png". A full path stays as it is, since Path.Combine
			// returns a rooted second part unchanged.
			string str = xmlRd[isTextXMLAttrStr];
			isText = ((str != null) && (str.Length != 0)) ? str == "1" : false;

			str = xmlRd[valueXMLAttrStr];
			if(str == null)
				str = string.Empty;

			if(!isText && (str != string.Empty) && !string.IsNullOrEmpty(TitlePropertySpecFileName.s_destinationDir))
			{
				str = Path.Combine(TitlePropertySpecFileName.s_destinationDir, str);
			}
			return str;
		}

		///<summary>%ΥǥꥢޥѴ<BR></summary>
		///<param name="xmlRd"> XmlTextReader ꥪ֥<BR></param>
		protected override void DeserializeValue(XmlTextReader xmlRd)
		{
			// The finally block clears the flag even when CheckFile throws.
			IsDeserialization = true;
			try
			{
				bool isText;
				string str = ReadTask(xmlRd, out isText);
				// Only non-empty path values are checked on disk; text and empty values go into
				// newValue unchanged.
				if ((str != string.Empty) && !isText)
				{
					str = CheckFile(str);
				}
				newValue = str;
			}
			finally
			{
				IsDeserialization = false;
			}
		}

		private string CheckFile(string str)
		{
			// Loops until the file exists. Each pass that finds no file asks Abort, Retry or
			// Ignore. When WarningBox.Suppress is set, it instead takes Ignore or Abort from
			// WarningBox.IgnoreWarning without a dialog.
			while(true)
			{
				if(File.Exists(str))
					return str;
				string msg = string.Format(PritaRo.Properties.Resources.FileNotExistEx, str);
				string caption = string.Format(PritaRo.Properties.Resources.FileNamePropertyCaption, Region.Design.name, DisplayName);
				DialogResult result = DialogResult.Ignore;
				if(WarningBox.Suppress)
					result = WarningBox.IgnoreWarning ? DialogResult.Ignore : DialogResult.Abort;
				else
					result = MessageBox.Show(msg, caption, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button3, (MessageBoxOptions)(MB_TOPMOST | MB_SETFOREGROUND | MB_SYSTEMMODAL));
				switch(result)
				{
					case DialogResult.Retry:
						// Retry shows an OpenFileDialog started at the missing path with this
						// property's filter. A chosen file replaces str and the loop checks it
						// again; cancel or any dialog error leaves str unchanged and asks again.
						MethodInvoker inv = delegate {

								try
								{
									OpenFileDialog dialog = new OpenFileDialog();
									dialog.CheckFileExists = true;
									dialog.DereferenceLinks = true;
									dialog.FileName = str;
									dialog.Filter = this._filter;
									dialog.InitialDirectory = Path.GetDirectoryName(str);
									if(dialog.ShowDialog() == DialogResult.OK)
									str = dialog.FileName;
								}
								catch{ 
								}

						};
						// When called off the UI thread, the dialog runs on the thread of the
						// first open form; otherwise it runs inline.
						Form form = null;
						if(Application.OpenForms.Count > 0)
							form = Application.OpenForms[0];
						if((form != null) && form.InvokeRequired)
							form.Invoke(inv);
						else
							inv();

						break;
					// Ignore logs the missing file and loads the property as empty.
					case DialogResult.Ignore:
						string localizedIgnoreMsg = string.Format(PritaRo.Properties.Resources.FileNotFound, str, PritaRo.Properties.Resources.Ignored);
						Region.TitleLog.TraceError(localizedIgnoreMsg);
						return string.Empty;
					// Abort, and any other result, logs the missing file and throws a
					// ProcessedException wrapping a FileNotFoundException for the path.
					case DialogResult.Abort:
					default:
						string localizedAbortMsg = string.Format(PritaRo.Properties.Resources.FileNotFound, str, PritaRo.Properties.Resources.Aborted);
						Region.TitleLog.TraceError(localizedAbortMsg);
						throw new ProcessedException(new FileNotFoundException(null, str));
				} 
			} 
		}
	}
}
