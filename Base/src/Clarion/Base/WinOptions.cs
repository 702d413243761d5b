/*
 * Exposes options held in ICSharpCode.Core Properties trees through INI-style section and entry
 * interfaces. WinOptions.Section sends four names to purpose-built sections that gather values
 * from the Clarion version objects. Any other name wraps the Properties stored under it in
 * PropertyService in a WinOptionSection. A WinOptionSection turns the string values of its
 * Properties into entries and its nested Properties into sections, recursively. Each
 * WinOptionEntry keeps its encoded key and the Properties it came from, so reads and writes go
 * straight to that shared store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using ICSharpCode.Core;
using Clarion.ASL;
using Clarion.Core.Options;

namespace Clarion.Base
{
	/// <summary>
	/// A live view of one value: every access reads or writes info under key, so changes show
	/// through any other wrapper of the same Properties object.
	/// </summary>
	class WinOptionEntry : IWinOptionEntry
	{
		string key;
		Properties info;
		
		/// <summary>
		/// Encodes an INI entry name as a Properties key: underscores become ":us:" first, then
		/// spaces become underscores, so "my_opt x" becomes "my:us:opt_x".
		/// </summary>
		internal static string MakeKey(string key)
		{
			string newKey = key.Replace("_", ":us:");
			return newKey.Replace(' ', '_');
		}
		
		internal WinOptionEntry(string entry, Properties info)
		{
			this.key = WinOptionEntry.MakeKey(entry);
			this.info = info;
		}

		

		public bool IsString
		{
			get
			{
				long result;
				// Anything that does not parse as a long counts as text, e.g. "12" gives false and
				// "bin dir" gives true.
				return !long.TryParse(this.info[this.key], out result);
			}
		}

		public string Value(bool decrypt)
		{
			return this.info[this.key];
		}

		/// <summary>
		/// Writes under the encoded key in the shared Properties, so the new text is seen by every
		/// entry and section wrapping that object.
		/// </summary>
		public void Store(string value, bool encrypt)
		{
			this.info[this.key] = value;
		}

		public byte[] Data
		{
			get
			{
				return this.info.Get<byte[]>(this.key, null);
			}
			set
			{
				this.info.Set<byte[]>(key, value);
				
			}
		}

		public int ValueL
		{
			get
			{
				// Numeric text is returned as is; an out-of-range number such as "3000000000"
				// raises OverflowException, which the catch below does not handle.
				try {
					return Int32.Parse(this.info[this.key]);
				}
				catch(FormatException){
					string s = this.info[this.key];
					if (s.Equals("true",StringComparison.CurrentCultureIgnoreCase)) {
						return 1;
					}
					else {
						return 0;
					}	
				}
			}
			set
			{
				info.Set<int>(key ,value);
			}
		}

		public uint ValueUL
		{
			get
			{
				// Unlike ValueL there is no boolean fallback, so text that is negative or not a
				// number throws.
				return UInt32.Parse(this.info[this.key]);
			}
			set
			{
				info.Set<uint>(key,value);
			}
		}
	}

	/// <summary>
	/// Presents a ClarionVersion's version number as an entry; ValueL reads and writes that number
	/// on the version object, Value returns it as text, and Data, ValueUL and Store have no backing
	/// value.
	/// </summary>
	class CWVersionOptionEntry : IWinOptionEntry
	{
		ClarionVersion version;

		internal CWVersionOptionEntry(ClarionVersion v)
		{
			this.version = v;
		}

		public byte[] Data
		{
			get
			{
				return null;
			}
			set
			{
				
			}
		}

		public bool IsString
		{
			get
			{
				// Reports false because the value is always a number.
				return false;
			}
		}

		public int ValueL
		{
			get
			{
				return this.version.CwVersion;
			}
			set
			{
				this.version.CwVersion = value;
			}
		}

		public uint ValueUL
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public void Store(string value, bool encrypt)
		{
		}

		public string Value(bool decrypt)
		{
			return (this.version.CwVersion).ToString();
		}
	}
	
	/// <summary>
	/// Read-only lookup from entry name to entry, filled either by Add or from the string values of
	/// a Properties object.
	/// </summary>
	class WinOptionEntryList : IReadOnlyEntries
	{
		private Dictionary<string, IWinOptionEntry> entries;
		
		internal delegate string GetEntryName(string name);
		
		internal WinOptionEntryList()
		{
			this.entries =
				new Dictionary<string, IWinOptionEntry>();
		}

		/// <summary>
		/// entryNameMaker picks the lookup name, e.g. TypesSection upper-cases it, while the
		/// WinOptionEntry still gets the decoded name so MakeKey rebuilds the original stored key.
		/// </summary>
		internal WinOptionEntryList(Properties entryList, GetEntryName entryNameMaker)
		{
			if (entryList == null) {
				entries =
					new Dictionary<string, IWinOptionEntry>();
			}
			else {
				string [] names = entryList.Elements;
				entries =
					new Dictionary<string, IWinOptionEntry>(names.Length);
				foreach (string anEntry in names) {
					// Only string values become entries; nested Properties are left for
					// WinOptionSectionList, which turns them into sections.
					string strValue = entryList.Get(anEntry) as string;
					if (strValue != null) {
						// Reverses MakeKey: "my:us:opt_x" becomes "my:us:opt x" and then "my_opt
						// x". Restoring underscores before spaces would wrongly turn them into
						// spaces.
						string entryName = anEntry.Replace('_',' '); //was of form clarion_options
						entryName = entryName.Replace(":us:","_");
						// Dictionary.Add throws ArgumentException when two stored names yield the
						// same lookup name, e.g. "a" and "A" under an upper-casing maker.
						entries.Add(entryNameMaker(entryName), new WinOptionEntry(entryName, entryList));
					}
				}
			}
		}
		

		internal void Add(string entryName, IWinOptionEntry entry)
		{
			entries.Add(entryName, entry);
		}

		public virtual bool ContainsEntry(string entry)
		{
			return entries.ContainsKey(entry);
		}

		IEnumerator<string> IEnumerable<string>.GetEnumerator()
		{
			return (IEnumerator<string>)entries.Keys.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator)entries.Keys.GetEnumerator();
		}

		public virtual IWinOptionEntry this[string entry]
		{
			get { return entries[entry]; }
		}


	}

	class WinOptionSectionList : IReadOnlySections
	{
		private Dictionary<string, IWinOptionSection> sections;
		
		internal delegate string GetEntryName(string name);
		
		internal WinOptionSectionList()
		{
			this.sections =
				new Dictionary<string, IWinOptionSection>();
		}

		/// Creates a list of sections.  entryList is a collection of sections where
		/// each sections' Properties object is a collection of Properties Objects.
		internal WinOptionSectionList(Properties entryList)
		{
			if (entryList == null) {
				sections =
					new Dictionary<string, IWinOptionSection>();
			}
			else {
				string [] names = entryList.Elements;
				sections =
					new Dictionary<string, IWinOptionSection>(names.Length);
				foreach (string aSection in names) {
					// Only nested Properties become sections, each wrapped at once, so the whole
					// subtree is built when the outer section is constructed.
					Properties properties = entryList.Get(aSection) as Properties;
					if (properties != null) {
						sections.Add(aSection, new WinOptionSection(properties));
					}
				}
			}
		}
		

		internal void Add(string sectionName, IWinOptionSection section)
		{
			sections.Add(sectionName, section);
		}

		public virtual bool ContainsSection(string section)
		{
			return sections.ContainsKey(section);
		}

		IEnumerator<string> IEnumerable<string>.GetEnumerator()
		{
			return (IEnumerator<string>)sections.Keys.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator)sections.Keys.GetEnumerator();
		}

		public virtual IWinOptionSection this[string section]
		{
			get { return sections[section]; }
		}
	}

	/// Used to wrap WinSys options to access and modify the PropertyService version options stored in memory
	class WinOptionSection : IWinOptionSection
	{
		protected WinOptionEntryList entries;
		protected WinOptionSectionList sections;
		protected Properties info;

		/// <summary>
		/// Both lists are built from props only here, so entries or sections later added through
		/// CreateEntry or CreateSection appear only in a newly built WinOptionSection.
		/// </summary>
		internal WinOptionSection(Properties props)
		{
			info = props;
			// EntryName is virtual and bound here during base construction, so a subclass override
			// such as TypesSection's shapes the lookup names.
			entries = new WinOptionEntryList(props, new WinOptionEntryList.GetEntryName(EntryName));
			sections = new WinOptionSectionList(props);
		}

		virtual internal string EntryName(string entryName)
		{
			return entryName;
		}

		public virtual IReadOnlyEntries Entries
		{
			get {
				return entries;
			}
		}

		public virtual IReadOnlySections Sections
		{
			get {
				return sections;
			}
		}

		/// <summary>
		/// Overwrites any value already stored under that name with a new empty Properties, and the
		/// returned section wraps that new object.
		/// </summary>
		public virtual IWinOptionSection CreateSection(string section) {
			WinOptionSection sec;
			Properties props = new Properties();
			info.Set(section,props);
			sec = new WinOptionSection(props);
			return sec;
		}

		public virtual IWinOptionEntry CreateEntry(string entry) {
			string key = WinOptionEntry.MakeKey(entry);
			// A missing entry is seeded with 0 so the key exists; an existing value is kept.
			if(!info.Contains(key)) {
				info.Set(key,0);
			}
			WinOptionEntry e = new WinOptionEntry(entry, info);
			return e;
		}

		public void RemoveEntry(string entry) {
			string key = WinOptionEntry.MakeKey(entry);
			// Only a plain value is removed; a nested section stored under the same key stays.
			if(info.Contains(key) && !(info.Get(key) is Properties)) {
				info.Remove(key);
			}
		}

		public void RemoveEntries() {
			// Iterates over a copy so removing keys does not disturb the enumeration.
			string [] names = (string [])info.Elements.Clone();
			foreach (string anEntry in names) {
				// Nested sections are left for RemoveSections, which removes only Properties
				// values.
				if(!(info.Get(anEntry) is Properties))
					this.info.Remove(anEntry);
			}
		}

		public void RemoveSection(string name) {
			if(info.Contains(name) && info.Get(name) is Properties) {
				info.Remove(name);
			}
		}

		public void RemoveSections() {
			string [] names = (string [])info.Elements.Clone();
			foreach (string aSection in names) {
				if(info.Get(aSection) is Properties)
					this.info.Remove(aSection);
			}
		}
	}

	/// Handles Redirection Macros Section
	class MacrosSection : WinOptionSection
	{
		/// <summary>
		/// Adds a "redname" entry that reads the "Name" key of the RedirectionFile Properties held
		/// in the version's Properties.
		/// </summary>
		internal MacrosSection(Properties props, Properties redirectionFileName) : base(props)
		{		
			entries.Add("redname",
				new WinOptionEntry("Name",
				                   redirectionFileName.Get<Properties>("RedirectionFile", null)));
		}
	}

	/// Emulates the version section
	class VersionSection : WinOptionSection
	{
		/// <summary>
		/// The base call builds default lists from v.Properties, but both are then replaced by a
		/// fixed set of aliases: INI names on the left, stored keys on the right, e.g. "bin" reads
		/// "path" and "is62" reads "IsClarion62".
		/// </summary>
		internal VersionSection(ClarionVersion v) : base(v.Properties) {

			entries = new WinOptionEntryList();
			entries.Add("ovl", new WinOptionEntry("ovl", v.Properties));
			entries.Add("libsrc", new WinOptionEntry("libsrc", v.Properties));
			entries.Add("ini", new WinOptionEntry("ini", v.Properties));
			entries.Add("DdeTimeout", new WinOptionEntry("DdeTimeout", v.Properties));
			entries.Add("is62", new WinOptionEntry("IsClarion62", v.Properties));
			entries.Add("CWVersion", new CWVersionOptionEntry(v));

			entries.Add("bin", new WinOptionEntry("path", v.Properties));

			Properties redProps = v.Properties.Get<Properties>("RedirectionFile", new Properties());//some options specific to the redirection file are stored with the version

			// "red" and "root" read from the RedirectionFile Properties and its nested "Macros"
			// Properties rather than from the version's own keys.
			entries.Add("red", new WinOptionEntry("Name", redProps));
			
			Properties macroProps = redProps.Get<Properties>("Macros", new Properties());
			
			entries.Add("root", new WinOptionEntry("root", macroProps));			

			sections = new WinOptionSectionList();
			RedirectionVersion redVer = v.RedirectionFile;
			sections.Add("Redirection Macros", new MacrosSection(redVer.MacroProperties, v.Properties));
			
			Properties compilerList = v.Properties.Get<Properties>("Compilers", new Properties());
			string entry;
			// A missing or unreadable "clw" compiler gives an empty string, which selects
			// "Compiler DLLs".
			try {
				entry = compilerList["clw"];
			}
			catch(Exception){
				entry = String.Empty;
			}
			// The section name depends on the clw compiler file, e.g. "c.EXE" gives "Compiler
			// EXEs" and "c.dll" gives "Compiler DLLs".
			if (entry.EndsWith(".exe",StringComparison.CurrentCultureIgnoreCase)) {
				sections.Add("Compiler EXEs", new WinOptionSection(compilerList));
			} else {
				sections.Add("Compiler DLLs", new WinOptionSection(compilerList));
				
			}
			// "paths" exposes the version's raw Properties with the default entry mapping.
			sections.Add("paths", new WinOptionSection(v.Properties));
		}
	}

	/// Base for sections that cannot be created or removed
	abstract class NoCreateSection : IWinOptionSection
	{
		public abstract IReadOnlyEntries Entries
		{
			get;
		}
		
		public abstract IReadOnlySections Sections
		{
			get;
		}

		/// <summary>
		/// Each create and remove call throws NotImplementedException naming the concrete type.
		/// </summary>
		public IWinOptionSection CreateSection(string section) {
			throw new NotImplementedException("CreateSection for "+GetType().ToString()+" "+section);
		}

		public IWinOptionEntry CreateEntry(string entry) {
			throw new NotImplementedException("CreateEntry for "+GetType().ToString()+" "+entry);
		}

		public void RemoveEntry(string entry) {throw new NotImplementedException("RemoveEntry for "+GetType().ToString()+" "+entry);}

		public void RemoveEntries() {throw new NotImplementedException("RemoveEntries for "+GetType().ToString());}

		public void RemoveSection(string name) {throw new NotImplementedException("RemoveSection for "+GetType().ToString());}

		public void RemoveSections() {throw new NotImplementedException("RemoveSections for "+GetType().ToString());}
	}
	
	class VersionsSection : NoCreateSection
	{
		WinOptionSectionList sections;
		
		internal VersionsSection()
		{
			sections = new WinOptionSectionList();
			// The internal version is listed under the empty name "", the external ones under
			// their own names; a repeated name would make Add throw.
			ClarionVersion version = Versions.GetVersion(true);//internal
			sections.Add("",new VersionSection(version));
					
			string [] versions = Versions.VersionList(true);//externals
			foreach (string ver in versions) {
				version = Versions.GetVersion(ver);  
				sections.Add(ver, new VersionSection(version));
			}
		}
		
		public override IReadOnlyEntries Entries
		{
			// Returns a new empty list on each call.
			get { return new WinOptionEntryList(); }
		}
		
		public override IReadOnlySections Sections
		{
			get { return sections; }
		}
	}
	
	class ProjectSystemSection : NoCreateSection
	{
		WinOptionSectionList sections;
		internal ProjectSystemSection()
		{
			sections = new WinOptionSectionList();
			ClarionVersion version = Versions.GetVersion(true);
			// The cast throws InvalidCastException if "Compilers" holds a non-Properties value.
			Properties compilerList = (Properties)version.Properties.Get("Compilers");
			sections.Add("Compilers", new WinOptionSection(compilerList));
		}
		public override IReadOnlyEntries Entries
		{
			get { return new WinOptionEntryList(); }
		}
		
		public override IReadOnlySections Sections
		{
			get { return sections; }
		}
	}

	class PathsSection : NoCreateSection
	{
		WinOptionEntryList entries;
		/// <summary>
		/// Exposes a subset of the VersionSection aliases, taken from the internal version only.
		/// </summary>
		internal PathsSection()
		{
			entries = new WinOptionEntryList();
			ClarionVersion version = Versions.GetVersion(true);
			entries.Add("bin", new WinOptionEntry("path", version.Properties));
			entries.Add("libsrc", new WinOptionEntry("libsrc", version.Properties));

			Properties redProps = version.Properties.Get<Properties>("RedirectionFile", new Properties());//some options specific to the redirection file are stored with the version
			Properties macroProps = redProps.Get<Properties>("Macros", new Properties());

			entries.Add("root", new WinOptionEntry("root", macroProps));
		}
		public override IReadOnlyEntries Entries
		{
			get { return entries; }
		}
		
		public override IReadOnlySections Sections
		{
			get { return new WinOptionSectionList(); }
		}
	}

	class TypesSection : WinOptionSection
	{
		/// <summary>
		/// When no "Type32" Properties is stored, the base builds empty lists from null and the
		/// block below seeds defaults and rebuilds the entries.
		/// </summary>
		internal TypesSection() : base(PropertyService.Get<Properties>("Type32", null))
		{ // create default [Type32] values when none are stored yet
			if (info == null) {
				info = new Properties();
				info.Set("signed","long");
				info.Set("unsigned","long");
				info.Set("handle","long");
				info.Set("bool","long");
				// Storing the defaults in PropertyService means later TypesSection instances find
				// them and skip this block.
				PropertyService.Set("Type32",info);
				entries = new WinOptionEntryList(info, new WinOptionEntryList.GetEntryName(EntryName));
			}
		}
		
		
		internal override string EntryName(string entryName)
		{
			// Lookup names are upper-cased, e.g. "signed" is found as "SIGNED".
			return entryName.ToUpperInvariant();
		}
	}

	/// The WinOptions object wraps the XML-based Clarion options storage in a way
	/// that allows for programatic access to the clarion options.  The wrapper
	/// translates INI-based section and entry access into ICSharpCode.Core.Properties
	/// access.
	/// INI behavior is emulated for version sections and redirection macros
	/// sections.
	public class WinOptions : IWinOptions
	{
		public WinOptions()
		{
		}

		/// <summary>
		/// Four names are special-cased; any other name looks up a top-level Properties in
		/// PropertyService.
		/// </summary>
		public IWinOptionSection Section(string name)
		{
			Properties properties = null;
			switch (name)
			{
				case "Project System" :
					return new ProjectSystemSection();
				case "Versions" :
					return new VersionsSection();
				case "paths" :
					return new PathsSection();
				case "Type32" :
					return new TypesSection(); 
			}
			properties = PropertyService.Get<Properties>(name, null);
			// When no Properties is found, the name is removed from PropertyService and null is
			// returned, so callers must check for null.
			if (properties == null) {
				PropertyService.Remove(name);
				return null;
			}
			return new WinOptionSection(properties);
		}
		
		
		public IWinOptionSection CreateSection(string name) {
			// Wraps the stored Properties of that name, or a new empty one when none is found.
			return new WinOptionSection(PropertyService.Get<Properties>(name,new Properties()));
		}

		public void RemoveSection(string name) {
			PropertyService.Remove(name);
		}
	}
	
}
