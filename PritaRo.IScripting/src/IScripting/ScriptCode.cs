/*
 * Holds a script's source text in memory or backed by a file, with two dirty flags: Draft for
 * in-memory edits and FileDraft for text that must be reloaded from disk. Reading Code while
 * FileDraft is set on a file-based script rereads the file and clears the flag, which restamps the
 * recorded write time. CheckFileChange compares the file's current write time with that stamp, and
 * SaveChanges writes the text back and restamps it.
 */
using System;
using System.Text;


using System.IO;

namespace PritaRo.IScripting
{
	[Serializable]
	public class ScriptCode
	{
		#region <<属性域>>

		protected FileInfo _fileInfo = null;

		private String _code = "";
		
		private bool _fileDraft = true;
		
		/// <summary>
		/// UTC write time seen at the last sync with the file; DateTime(0) means no stamp, so any
		/// existing file compares as newer.
		/// </summary>
		protected DateTime _fileTime = new DateTime(0);

		#endregion

		#region <<属性>>

		/// <summary>
		/// 获取或设置脚本内容。
		/// </summary>
		/// <value>字符串，表示脚本内容。</value>
		public String Code
		{
			get
			{
				if (FileDraft && FileBased)
				{
					StreamReader sr = new StreamReader(SrcFile);
					try
					{
						_code = sr.ReadToEnd();
					}
					finally
					{
						sr.Close();
					}
					FileDraft = false;
				}
				return _code;
			}
			// Ignored silently when ReadOnly; it never touches the file and only marks Draft.
			set
			{
				if (ReadOnly == false)
				{
					_code = value;
					Draft = true;
				}
			}
		}

		/// <summary>
		/// 获取或设置脚本是否是文件脚本。
		/// </summary>
		public bool FileBased { get; set; }

		/// <summary>
		/// 获取或设置脚本文件。
		/// </summary>
		public String SrcFile
		{
			get
			{
				if (FileBased == false)
					return "";

				if (_fileInfo != null)
					return _fileInfo.FullName;

				return "";
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					_fileInfo = null;
					_fileTime = new DateTime(0);
				}
				else
				{
					_fileInfo = new FileInfo(value);

					if (_fileInfo.Exists)
					{
						_fileTime = _fileInfo.LastWriteTimeUtc;
					}
					else
					{
						_fileTime = new DateTime(0);
					}
				}
			}
		}

		/// <summary>
		/// 获取或设置脚本在文件中的内容是否已经改变。
		/// </summary>
		public bool FileDraft
		{
			get
			{
				return _fileDraft;
			}
			set
			{
				// Clearing the flag on an existing file restamps the write time, so
				// CheckFileChange reports only writes made after this point.
				if (FileBased && !value && _fileInfo != null && _fileInfo.Exists)
				{
					_fileInfo.Refresh();
					_fileTime = _fileInfo.LastWriteTimeUtc;
				}
				_fileDraft = value;
			}
		}

		/// <summary>
		/// 获取或设置脚本的内容是否已经改变。
		/// </summary>
		public bool Draft { get; set; }

		/// <summary>
		/// 获取或设置指示脚本是否为只读。
		/// </summary>
		public bool ReadOnly { get; set; }

		public VsaScriptingLanguages Language { get; protected set; }

		#endregion

		#region <<构造>>
		public ScriptCode(ScriptCode from)
		{
			FileBased = from.FileBased;
			ReadOnly = from.ReadOnly;
			SrcFile = from.SrcFile;
			Language = from.Language;
			Draft = false;

			// Only in-memory scripts copy the text; file-based copies leave FileDraft set so the
			// first Code read loads the file.
			if (from.FileBased == false)
			{

				_code = from.Code;
				FileDraft = false;
			}
			else
			{
				FileDraft = true;
			}
		}

		public ScriptCode(ScriptCode from, String destinationFile)
		{
			FileBased = true;
			Code = from.Code;
			ReadOnly = false;
			Language = from.Language;
			FileDraft = false;

			// Overwrites the destination; SrcFile is assigned only afterwards so its stamp
			// reflects this write.
			StreamWriter sw = new StreamWriter(destinationFile, false, Encoding.UTF8);
			try
			{
				sw.Write(from.Code);
			}
			finally
			{
				sw.Close();
			}

			SrcFile = destinationFile;
			Draft = false;
			FileDraft = false;
		}

		public ScriptCode(String code, VsaScriptingLanguages language)
		{
			Code = code;
			FileBased = false;
			SrcFile = "";
			FileDraft = false;
			Draft = false;
			ReadOnly = false;
			Language = language;
		}

		public ScriptCode(String sourceFile, bool fileBased, bool readOnly, VsaScriptingLanguages language)
		{
			FileBased = fileBased;
			ReadOnly = readOnly;
			Language = language;

			StreamReader sr = new StreamReader(sourceFile);
			try
			{
				// Assigns the field directly, so the text loads even when readOnly is true.
				_code = sr.ReadToEnd();
			}
			finally
			{
				sr.Close();
			}

			if (fileBased)
				SrcFile = sourceFile;
			else
				SrcFile = "";

			FileDraft = false;
			Draft = false;
		}

		public ScriptCode(String sourceFile, String destinationFile, VsaScriptingLanguages language)
		{
			FileBased = true;
			// Clearing FileDraft first keeps the Code read below from trying to reload a file
			// while SrcFile is still empty.
			FileDraft = false;
			ReadOnly = false;
			Language = language;

			StreamReader sr = new StreamReader(sourceFile);
			try
			{
				Code = sr.ReadToEnd();
			}
			finally
			{
				sr.Close();
			}
			StreamWriter sw = new StreamWriter(destinationFile, false, Encoding.UTF8);
			try
			{
				sw.Write(Code);
			}
			finally
			{
				sw.Close();
			}
			SrcFile = destinationFile;
			FileDraft = false;
			Draft = false;
		}
		#endregion

		#region <<方法>>

		public void SaveChanges()
		{
			// If FileDraft is still set, reading Code reloads the file before writing it back.
			// Draft is left unchanged.
			if (FileBased && !string.IsNullOrEmpty(SrcFile))
			{
				StreamWriter sw = new StreamWriter(_fileInfo.FullName, false, Encoding.UTF8);

				try
				{
					sw.Write(Code);
				}
				finally
				{
					sw.Close();
				}

				FileDraft = false;
			}
		}

		public bool CheckFileChange()
		{
			if (FileBased && _fileInfo != null)
			{
				_fileInfo.Refresh();
				DateTime dtChange = _fileInfo.LastWriteTimeUtc;
				// Example: stamp 10:00 and file rewritten at 10:05 gives true; a deleted file
				// gives false.
				return _fileInfo.Exists && dtChange > _fileTime;
			}

			return false;
		}
		#endregion
	}
}
