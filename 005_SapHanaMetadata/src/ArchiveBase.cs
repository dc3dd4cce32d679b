/*
 * Keeps a list of archive entries in r, fills it from the file system and runs extraction or
 * verification over it, with subclasses supplying the per-entry work through the abstract hooks.
 * AddFromList splits a "|" list and passes each spec to CollectSpec, which reaches CollectPath or
 * CollectDirectory; these append entries and skip paths already present. RunExtraction calls
 * PrepareOperation when O is not 1, then InitializeExtraction, totals entry sizes into hfc, runs
 * ProcessEntries (which calls ExtractEntryAt per entry) and ends with FinalizeExtraction. Entries
 * are filtered by the attribute mask extractFlags, the "|"-separated excludedPaths patterns and
 * basePath containment, and the selection is stored in entrySkipped.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
	internal abstract class ArchiveBase : ComponentBase
	{
		/// <summary>
		/// Bit mask compared with each entry's i(); an entry is skipped when any bit overlaps.
		/// SetExcludedAttributes builds it from letters as H=2, S=4, A=32 and R=1.
		/// </summary>
		protected internal int extractFlags;

		private bool testMode;

		protected internal bool recurseSubfolders;

		protected internal string basePath = "";

		protected internal ObjectList r = new ObjectList();

		/// <summary>
		/// Despite the name, a true element marks an entry as selected: ProcessEntries processes
		/// entry n in selected-only mode only when entrySkipped[n] is true. The array is grown to
		/// r.Count but never shrunk, so it can be longer than r.
		/// </summary>
		protected internal bool[] entrySkipped = new bool[0];

		protected internal string excludedPaths = "";

		protected internal static int DefaultBufferSize = 256;

		protected internal abstract void ExtractEntryAt(int index);

		public abstract void Cleanup();

		public abstract void PrepareOperation();

		protected internal abstract void InitializeExtraction();

		protected internal abstract void FinalizeExtraction();

		/// <summary>
		/// Recursion starts enabled, and Reset restores the same default.
		/// </summary>
		public ArchiveBase(object owner)
			: base(owner)
		{
			base.o = true;
			recurseSubfolders = true;
		}

		public virtual ObjectList GetEntries()
		{
			return r;
		}

		/// <summary>
		/// Every entry's n and s values are set back to -1 before the base extraction runs, so
		/// state from a previous run does not carry over.
		/// </summary>
		public override void ExtractTo(string path)
		{
			if (L())
			{
				i(125, "Component is busy.");
			}
			try
			{
				ResetEntryStates();
				base.H();
				base.ExtractTo(path);
			}
			catch (IOException ex)
			{
				R(ex);
			}
		}

		protected internal void ResetEntryStates()
		{
			for (int index = 0; index < r.Count; index++)
			{
				((EntryBase)r[index]).n(-1L);
				((EntryBase)r[index]).s(-1L);
			}
		}

		public void SetExclusionFilter(string value)
		{
			if (L())
			{
				i(125, "Component is busy.");
			}
			excludedPaths = value;
		}

		private void SetExtractFlags(int value)
		{
			if (L())
			{
				i(125, "Component is busy.");
			}
			extractFlags = value;
		}

		/// <summary>
		/// The value is first given to ErrorCodeInfo.L; only if that throws is it read as letters,
		/// in any case and any order. For example, "hr" becomes 2|1 = 3, and letters other than H,
		/// S, A and R are ignored.
		/// </summary>
		private void SetExcludedAttributes(string value)
		{
			try
			{
				int flags = ErrorCodeInfo.L(value);
				SetExtractFlags(flags);
			}
			catch (Exception)
			{
				int flags = 0;
				value = value.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				if (value.IndexOf('H') != -1)
				{
					flags |= 2;
				}
				if (value.IndexOf('S') != -1)
				{
					flags |= 4;
				}
				if (value.IndexOf('A') != -1)
				{
					flags |= 32;
				}
				if (value.IndexOf('R') != -1)
				{
					flags |= 1;
				}
				SetExtractFlags(flags);
			}
		}

		/// <summary>
		/// Reverses the letter mapping in the fixed order H, S, A, R and drops all other bits. For
		/// example, flags 35 (32+2+1) give "HAR".
		/// </summary>
		public string FormatFlags()
		{
			string text = "";
			if ((extractFlags & 2) == 2)
			{
				text += "H";
			}
			if ((extractFlags & 4) == 4)
			{
				text += "S";
			}
			if ((extractFlags & 0x20) == 32)
			{
				text += "A";
			}
			if ((extractFlags & 1) == 1)
			{
				text += "R";
			}
			return text;
		}

		public bool IsTestMode()
		{
			return testMode;
		}

		public void SetTestMode(bool value)
		{
			testMode = value;
		}

		public void SetBaseFlag(bool value)
		{
			base.o = value;
		}

		public void SetRecursion(bool value)
		{
			if (L())
			{
				i(125, "Component is busy.");
			}
			recurseSubfolders = value;
		}

		/// <summary>
		/// The check for a trailing '/' or '\\' is made on the argument, not on Ro's result. An
		/// empty path gets no separator appended.
		/// </summary>
		public virtual void SetBasePath(string path)
		{
			basePath = Ro(path);
			if (!path.Equals("") && !EndsWithSeparator(path))
			{
				basePath += hex;
			}
		}

		public string GetBasePath()
		{
			return basePath;
		}

		/// <summary>
		/// Serves three named properties and passes any other name to the base class. When
		/// request.J() is true, the current value is returned as text; otherwise the argument is
		/// applied and "" is returned. "ExtractFilesOnly" maps to testMode.
		/// </summary>
		protected internal override string GetProperty(ArgumentReader request)
		{
			if (request.L("excludedattributes"))
			{
				if (request.J())
				{
					return FormatFlags() ?? "";
				}
				SetExcludedAttributes(request.G());
				return "";
			}
			if (request.L("GuiAvailable"))
			{
				if (request.J())
				{
					return xw().ToString() ?? "";
				}
				pg(request.A());
				return "";
			}
			if (request.L("ExtractFilesOnly"))
			{
				if (request.J())
				{
					return IsTestMode().ToString() ?? "";
				}
				SetTestMode(request.A());
				return "";
			}
			return base.GetProperty(request);
		}

		/// <summary>
		/// When a file name is given, k is set and there is no output stream, the name gets
		/// basePath as a prefix. If a directory already exists there, the entry must itself end in
		/// "/" or error 112 is thrown. With hep set, the directory's time is applied, and true is
		/// returned without writing anything. All other cases go to K, and an IOException from K
		/// yields false after being passed to R.
		/// </summary>
		protected internal bool WriteEntry(string fileName, string entryName, ContentStream input, long modifiedTime, int attributes, ContentStream output)
		{
			if (!fileName.Equals("") && k && output == null)
			{
				fileName = basePath + fileName;
				QP(fileName);
				if (DirectoryExists(fileName))
				{
					if (!entryName.EndsWith("/", StringComparison.Ordinal))
					{
						throw new ArchiveException(112, "Can't write file " + fileName + ": a directory of that name already exists.");
					}
					if (hep)
					{
						new FileHandle(fileName).G(modifiedTime);
					}
					return true;
				}
			}
			try
			{
				return K(fileName, entryName, input, modifiedTime, attributes, false, output);
			}
			catch (IOException ex)
			{
				R(ex);
			}
			return false;
		}

		/// <summary>
		/// Tests in order. An entry with an empty PK() is never skipped. After that, the entry is
		/// skipped on any attribute overlap with extractFlags, on matching hfd once both are in
		/// XS() form, or on matching excludedPaths with path resolution.
		/// </summary>
		protected internal bool ShouldSkipEntry(int index)
		{
			if (((EntryBase)r[index]).PK().Equals(""))
			{
				return false;
			}
			if ((extractFlags & ((EntryBase)r[index]).i()) != 0)
			{
				return true;
			}
			if (!hfd.Equals(""))
			{
				string entryPath = new FileHandle(((EntryBase)r[index]).PK()).XS();
				string excludedPath = new FileHandle(hfd).XS();
				if (entryPath.Equals(excludedPath))
				{
					return true;
				}
			}
			return MatchesAnyPattern(((EntryBase)r[index]).PK(), excludedPaths, true);
		}

		/// <summary>
		/// Returns true when the name is empty or the file cannot be opened (after reporting error
		/// 111 through G). It returns false for stream-backed entries, directories and files that
		/// open. Stream-backed entries must also have a non-empty F(), or error 124 is thrown.
		/// </summary>
		protected internal bool ValidateInputFile(string fileName, int index)
		{
			if (((EntryBase)r[index]).PC() != null)
			{
				if (((EntryBase)r[index]).F().Length == 0)
				{
					throw new ArchiveException(124, "Must specify a compressed name when using the InputStream functionality.");
				}
				return false;
			}
			if (fileName.Equals(""))
			{
				return true;
			}
			if (new FileHandle(fileName).XV())
			{
				return false;
			}
			try
			{
				if (het)
				{
					new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read).Close();
				}
				else
				{
					new FileContentStream(fileName).Close();
				}
			}
			catch (IOException)
			{
				G("Could not open file for read.", 111, index, fileName);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Always returns true. Along the way it gives every entry without an F() name the RV form
		/// of its PK(), rebuilds entrySkipped and totals into hfc the sizes of the entries to be
		/// processed. That size is the stream length for stream-backed entries and PP() for the
		/// rest.
		/// </summary>
		protected internal bool CheckEntries()
		{
			if (L())
			{
				i(125, "Component is busy.");
			}
			base.H();
			hfb = 0L;
			hfc = 0L;
			if (entrySkipped.Length < r.Count)
			{
				entrySkipped = new bool[r.Count];
			}
			for (int index = 0; index < r.Count; index++)
			{
				if (((EntryBase)r[index]).F().Equals(""))
				{
					((EntryBase)r[index]).P(RV(((EntryBase)r[index]).PK()));
				}
				bool skip = ShouldSkipEntry(index);
				// The inverted flag is stored on purpose, because ProcessEntries treats true as
				// "selected".
				entrySkipped[index] = !skip;
				if (skip)
				{
					continue;
				}
				if (((EntryBase)r[index]).PC() != null)
				{
					hfc += ((EntryBase)r[index]).PC().i.Length;
				}
				else
				{
					hfc += ((EntryBase)r[index]).PP();
				}
			}
			return true;
		}

		protected internal override bool ValidateAll()
		{
			if (L())
			{
				i(125, "Component is busy.");
			}
			base.H();
			if (!base.ValidateAll())
			{
				return false;
			}
			return CheckEntries();
		}

		/// <summary>
		/// O is 3 while the loop runs and 1 afterwards. It drops to 1 only while an
		/// ArchiveException is reported through G, then returns to 3. A set hen stops the loop
		/// before the next entry. skip is a one-element array so that D can change the decision.
		/// </summary>
		private void ProcessEntries(bool selectedOnly)
		{
			O = 3;
			for (int index = 0; index < r.Count; index++)
			{
				if (hen)
				{
					break;
				}
				bool[] skip = new bool[1]
				{
					selectedOnly && !entrySkipped[index]
				};
				// Unless StringUtil2.fL(basePath) or hfa holds, an entry whose path leaves
				// basePath is forced to skip and reported with code 136. The report runs before D
				// sees the entry.
				if (!StringUtil2.fL(basePath) && !hfa && !IsEntryInsideBasePath(index))
				{
					skip[0] = true;
					K("File has relative path outside the root folder.", 136, index, ((EntryBase)r[index]).PK(), true);
				}
				D(index, skip);
				// The attribute mask is checked again here, because in non-selected mode
				// entrySkipped was never filled from ShouldSkipEntry.
				if (!skip[0] && (((EntryBase)r[index]).i() & extractFlags) == 0)
				{
					ApplyEntryPassword(index);
					try
					{
						if (IsTestMode())
						{
							((EntryBase)r[index]).X(RV(((EntryBase)r[index]).PK()));
						}
						ExtractEntryAt(index);
					}
					catch (ArchiveException ex)
					{
						O = 1;
						G(ex.L(), ex.H(), index, ((EntryBase)r[index]).PK());
						O = 3;
					}
					Qz(index);
				}
			}
			O = 1;
		}

		/// <summary>
		/// The entry path gets basePath as a prefix and is compared through IsUnderPath. Paths for
		/// which StringUtil2.fL holds count as inside.
		/// </summary>
		private bool IsEntryInsideBasePath(int index)
		{
			string text = ((EntryBase)r[index]).PK();
			if (!StringUtil2.fL(text))
			{
				text = basePath + text;
				return IsUnderPath(basePath, text);
			}
			return true;
		}

		protected internal bool IsEntryInsideCwd(int index)
		{
			string text = ((EntryBase)r[index]).F();
			if (!StringUtil2.fL(text))
			{
				text = "./" + text;
				return IsUnderPath(".", text);
			}
			return true;
		}

		public static bool IsCaseInsensitiveOs()
		{
			return ConnectionContext.m();
		}

		/// <summary>
		/// A plain prefix test is not enough, so the character after the parent must be a
		/// separator, unless the lengths are equal or the parent already ends in one. For example,
		/// "/data" against "/data2/x" fails on '2', while "/data/x" passes. Both sides are
		/// lowercased on a case-insensitive OS, and an IOException from XS gives false.
		/// </summary>
		public static bool IsUnderPath(string parent, string child)
		{
			FileHandle parentFile = new FileHandle(parent);
			FileHandle childFile = new FileHandle(child);
			try
			{
				string parentPath = parentFile.XS();
				string childPath = childFile.XS();
				if (IsCaseInsensitiveOs())
				{
					parentPath = parentPath.ToLower(System.Globalization.CultureInfo.InvariantCulture);
					childPath = childPath.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				}
				if (!childPath.StartsWith(parentPath, StringComparison.Ordinal))
				{
					return false;
				}
				return childPath.Length == parentPath.Length || parentPath.EndsWith("/", StringComparison.Ordinal) || parentPath.EndsWith("\\", StringComparison.Ordinal) || childPath[parentPath.Length] == '/' || childPath[parentPath.Length] == '\\';
			}
			catch (IOException)
			{
				return false;
			}
		}

		protected internal virtual void ApplyEntryPassword(int index)
		{
		}

		/// <summary>
		/// In selected-only mode, an entry is chosen when its F() name matches patterns and does
		/// not match excludedPaths, without path resolution; only chosen entries add to hfc. Any
		/// exception clears r before being passed to R, so a failed run leaves no entries.
		/// </summary>
		private void RunExtraction(bool selectedOnly, string patterns)
		{
			try
			{
				hen = false;
				if (L())
				{
					i(125, "Component is busy.");
				}
				if (O != 1)
				{
					PrepareOperation();
				}
				InitializeExtraction();
				hfb = 0L;
				hfc = 0L;
				if (selectedOnly)
				{
					if (entrySkipped.Length < r.Count)
					{
						entrySkipped = new bool[r.Count];
					}
					for (int index = 0; index < r.Count; index++)
					{
						entrySkipped[index] = MatchesAnyPattern(((EntryBase)r[index]).F(), patterns, false) && !MatchesAnyPattern(((EntryBase)r[index]).F(), excludedPaths, false);
						if (entrySkipped[index])
						{
							hfc += ((EntryBase)r[index]).PP();
						}
					}
				}
				else
				{
					for (int index = 0; index < r.Count; index++)
					{
						hfc += ((EntryBase)r[index]).PP();
					}
				}
				ProcessEntries(selectedOnly);
				FinalizeExtraction();
			}
			catch (Exception ex)
			{
				r.Clear();
				base.H();
				R(ex);
			}
		}

		public virtual void Verify()
		{
			RunExtraction(false, "");
		}

		public virtual void ExtractToDirectory(string patterns)
		{
			RunExtraction(true, patterns);
		}

		/// <summary>
		/// Duplicates are detected by comparing XS() forms against existing, and the hfd path is
		/// never added. A directory with an empty entry name is not added itself but can still be
		/// recursed into. Directory entry names always get a trailing "/".
		/// </summary>
		protected internal void CollectPath(string path, string entryName, ObjectList existing, FileHandle file, bool isDirectory, bool recurse)
		{
			if (file == null)
			{
				file = new FileHandle(path);
				isDirectory = file.XV();
			}
			string fullPath = file.XS();
			if (!hfd.Equals(""))
			{
				string excludedPath = new FileHandle(hfd).XS();
				if (fullPath.Equals(excludedPath))
				{
					return;
				}
			}
			if (existing.Contains(fullPath))
			{
				return;
			}
			if (!isDirectory || entryName.Length > 0)
			{
				AddNewEntry();
				if (isDirectory && !EndsWithSeparator(entryName))
				{
					entryName += "/";
				}
				((EntryBase)r[r.Count - 1]).P(entryName);
				((EntryBase)r[r.Count - 1]).X(path);
				int attributes = K(file, isDirectory);
				((EntryBase)r[r.Count - 1]).R(new ErrorCodeInfo(attributes).O());
			}
			if (!isDirectory || !recurse)
			{
				return;
			}
			string[] children = file.XI().XJ();
			if (children == null)
			{
				return;
			}
			for (int index = 0; index < children.Length; index++)
			{
				string childPath = AppendSeparator(path) + children[index];
				string childName = AppendSeparator(entryName) + children[index];
				// Passing a null handle makes each child re-check whether it is a directory.
				CollectPath(childPath, childName, existing, null, false, recurse);
			}
		}

		protected internal virtual void AddNewEntry()
		{
			r.Add(new EntryBase());
		}

		/// <summary>
		/// An empty input stays empty, so children of a root with an empty entry name get bare
		/// names rather than a leading separator. "a/" is kept as is, and "a" gets hex appended.
		/// </summary>
		private static string AppendSeparator(string path)
		{
			if (path.Length == 0)
			{
				return "";
			}
			char c = path[path.Length - 1];
			if (c == hex || c == '/')
			{
				return path;
			}
			return path + hex;
		}

		/// <summary>
		/// Only names are matched against the pattern, never full paths. Subdirectories are visited
		/// only when recurseSubfolders is set. A matching directory is added on its own through
		/// CollectPath without recursion, while this method descends into it separately with the
		/// longer prefix.
		/// </summary>
		protected internal void CollectDirectory(string pattern, string directory, string entryPrefix, ObjectList existing)
		{
			if (directory.Equals(""))
			{
				directory = ".";
			}
			string[] children = new FileHandle(directory).XI().XJ();
			string text = "";
			if (children == null)
			{
				return;
			}
			for (int index = 0; index < children.Length; index++)
			{
				if (hen)
				{
					break;
				}
				pr(0);
				text = directory;
				char c = directory[directory.Length - 1];
				if (c != hex && c != '/')
				{
					text += hex;
				}
				text += children[index];
				FileHandle file = new FileHandle(text);
				bool isDirectory = file.XV();
				if (isDirectory)
				{
					if (recurseSubfolders)
					{
						if (WildcardMatch(children[index], pattern))
						{
							CollectPath(text, entryPrefix + children[index] + "/", existing, file, isDirectory, false);
						}
						CollectDirectory(pattern, text, entryPrefix + children[index] + "/", existing);
					}
				}
				else if (WildcardMatch(children[index], pattern))
				{
					CollectPath(text, entryPrefix + children[index], existing, file, isDirectory, false);
				}
			}
		}

		/// <summary>
		/// Specs without wildcards are collected with recursion following recurseSubfolders.
		/// Wildcard specs scan the RR(spec) directory for names matching RV(spec).
		/// </summary>
		protected internal void CollectSpec(string spec, ObjectList existing)
		{
			if (!HasWildcards(spec))
			{
				CollectPath(Rk(spec), RV(Rk(spec)), existing, null, false, recurseSubfolders);
			}
			else
			{
				CollectDirectory(RV(spec), RR(spec), "", existing);
			}
		}

		private ObjectList GetEntryPaths()
		{
			ObjectList paths = new ObjectList();
			for (int index = 0; index < r.Count; index++)
			{
				paths.Add(new FileHandle(((EntryBase)r[index]).PK()).XS());
			}
			return paths;
		}

		/// <summary>
		/// The snapshot of current entry paths keeps the same file from being added twice. If hen
		/// is set during collection, Reset discards everything, including entries that were present
		/// before.
		/// </summary>
		public void AddFromList(string fileList)
		{
			if (L())
			{
				i(125, "Component is busy.");
			}
			try
			{
				base.H();
				ObjectList existing = GetEntryPaths();
				PathSplitter2 splitter = new PathSplitter2(fileList, "|");
				while (splitter.u() && !hen)
				{
					CollectSpec(splitter.v().Trim(), existing);
				}
				if (hen)
				{
					Reset();
				}
			}
			catch (IOException ex)
			{
				R(ex);
			}
		}

		/// <summary>
		/// Restores every setting changed through the setters to its default and clears hen, so the
		/// object can be reused.
		/// </summary>
		public virtual void Reset()
		{
			ExtractTo("");
			r.Clear();
			SetExtractFlags(0);
			z(false);
			QR(false);
			SetExclusionFilter("");
			SetBasePath("");
			SetBaseFlag(true);
			SetRecursion(true);
			QW("");
			hen = false;
		}

		public override void Close2(bool disposing)
		{
			Reset();
			base.Close2(disposing);
		}

		/// <summary>
		/// Returns true on the first pattern that matches; empty patterns are ignored. With
		/// resolvePaths, the directory parts of the pattern and the path are rewritten through
		/// XS(), and an IOException skips that pattern. A pattern ending in a separator also
		/// matches anything beneath it. For example, "docs/" matches "docs/a.txt" because the first
		/// five characters are equal.
		/// </summary>
		protected internal bool MatchesAnyPattern(string path, string patterns, bool resolvePaths)
		{
			PathSplitter2 splitter = new PathSplitter2(patterns, "|");
			while (splitter.u())
			{
				string pattern = splitter.v().Trim();
				if (pattern.Length == 0)
				{
					continue;
				}
				string patternName;
				if (resolvePaths)
				{
					if (!RR(pattern).Equals(""))
					{
						try
						{
							string patternDir = new FileHandle(RR(pattern)).XS();
							if (!EndsWithSeparator(patternDir))
							{
								patternDir += hex;
							}
							pattern = patternDir + RV(pattern);
						}
						catch (IOException)
						{
							continue;
						}
					}
					if (!RR(path).Equals(""))
					{
						try
						{
							string pathDir = new FileHandle(RR(path)).XS();
							if (!EndsWithSeparator(pathDir))
							{
								pathDir += hex;
							}
							path = pathDir + RV(path);
						}
						catch (IOException)
						{
							continue;
						}
					}
				}
				if (PathsMatch(path, pattern))
				{
					return true;
				}
				if (EndsWithSeparator(pattern))
				{
					if (pattern.Length <= path.Length)
					{
						if (PathsMatch(StringUtil2.pj(path, 0, pattern.Length), pattern))
						{
							return true;
						}
					}
					else if (!EndsWithSeparator(path) && (PathsMatch(path + "\\", pattern) || PathsMatch(path + "/", pattern)))
					{
						return true;
					}
				}
				// A pattern with a directory part needs the same directory (or, with recursion and
				// wildcards, a directory below it) plus a wildcard match on the file name. A bare
				// pattern needs wildcards and is matched against the file name only.
				patternName = RV(pattern);
				if (!patternName.Equals(pattern))
				{
					if (PathsMatch(RR(pattern), RR(path)) || (recurseSubfolders && StartsWithPath(RR(path), RR(pattern)) && HasWildcards(pattern)))
					{
						string fileName = RV(path);
						if (fileName.Length > 0 && WildcardMatch(fileName, patternName))
						{
							return true;
						}
					}
				}
				else if (HasWildcards(pattern) && WildcardMatch(RV(path), pattern))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Both sides are compared with hex replaced by '/' and, unless B() holds, in upper case.
		/// So "A\\b" and "a/B" are equal under case folding.
		/// </summary>
		protected internal bool PathsMatch(string first, string second)
		{
			first = first.Replace(hex, '/');
			second = second.Replace(hex, '/');
			if (!B())
			{
				first = first.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				second = second.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}
			return first.Equals(second);
		}

		protected internal bool StartsWithPath(string path, string prefix)
		{
			if (!B())
			{
				path = path.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				prefix = prefix.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}
			return path.StartsWith(prefix, StringComparison.Ordinal);
		}

		protected internal bool WildcardMatch(string name, string pattern)
		{
			if (!B())
			{
				name = name.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				pattern = pattern.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}
			return WildcardMatcher.v(name, pattern);
		}

		/// <summary>
		/// '?' and '*' always count. '[' counts only when it is not preceded by a backslash, so
		/// "a\\[b" gives false and "a[b]" gives true.
		/// </summary>
		protected internal bool HasWildcards(string path)
		{
			for (int index = 0; index < path.Length; index++)
			{
				char c = path[index];
				if (c == '?' || c == '*')
				{
					return true;
				}
				if (c == '[' && (index == 0 || path[index - 1] != '\\'))
				{
					return true;
				}
			}
			return false;
		}

		protected internal bool DirectoryExists(string path)
		{
			return new FileHandle(path).XV();
		}

		/// <summary>
		/// Both '/' and '\\' count, whatever hex is.
		/// </summary>
		protected internal bool EndsWithSeparator(string path)
		{
			if (path.Length == 0)
			{
				return false;
			}
			char c = path[path.Length - 1];
			if (c != '/')
			{
				return c == '\\';
			}
			return true;
		}

		protected internal override bool CanExtract()
		{
			return true;
		}
	}
}
