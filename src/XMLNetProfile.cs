using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using System.Globalization;


public class XMLNetProfile
{
    /// <summary>
    ///<remarks>
    /// This class supports the saving and loading of program options in a
    /// Windows .NET environment. It stores the options as XML data; hence it
    /// is easy to transport between systems and is flexible enough to allow
    /// editing by hand or as part of a launcher-installer.  Users of this 
    /// class needn't know anything about XmlDocument or working with XML.
    /// </remarks></summary>
    ///
    public XmlDocument profileDocument;    /**< Working instance of the class. */
	public string profileFileSpec;  /**< Path and filename with extension. */
	public string sectionName;      /**< Element/section of profile to work with. */
	/// <summary>
	/// When true, an entry such as "Display/Width" is split on '/' into nested elements; when
	/// false, the whole entry is one element name.
	/// </summary>
	public bool simplePath;			/**< Use slashes (simple) or array (complex) syntax. */

	/// <summary>
	/// Constructor takes the profile file, the section to work with and
	/// the path syntax, and creates an empty XmlDocument.
	/// </summary>
	/// <param name="profileFileSpec">Specifies profile name with path</param>
	/// <param name="sectionName">Element containing settings</param>
	/// <param name="simplePath">Simple vs. Complex nesting syntax</param>
    public XMLNetProfile(string profileFileSpec, string sectionName, bool simplePath) 
    {
		this.profileFileSpec = profileFileSpec;
		this.sectionName = sectionName;
		this.simplePath = simplePath;
		// The document stays empty until Load succeeds; SetEntry adds a "profile" root when none
		// exists, so settings can be written without loading first.
		profileDocument = new XmlDocument();
	}

	/// <summary>********************************************************
	/// The Load method reads the specified profile into an XmlDocument object.
	/// This method returns true when successful; otherwise, it shows the
	/// reason for the load failure and returns false.
	/// </summary>
	/// <returns></returns>
    public bool Load()
    {
        bool pResult = true;

		try {
			// Only XmlException and IOException become a false return; any other exception, such
			// as an access denial, reaches the caller.
			profileDocument.Load(profileFileSpec);
		}
		catch (Exception e) when (e is XmlException || e is IOException) {
			System.Windows.Forms.MessageBox.Show(
				"Warning - " + e.Message, "XMLNetProfile");
			pResult = false;
		}
		return pResult;
	}
	/// <summary>*********************************************
	/// This method writes the XML document to the profile file.
	/// </summary>
	/// <returns></returns>
    public bool Save()
    {
		XmlTextWriter pXmlTextWriter = null;
        bool pResult = true;

		try {
			// UTF8Encoding(false) writes no byte-order mark. Only XmlException is caught here, so
			// other exceptions, including I/O errors, reach the caller.
			pXmlTextWriter = new XmlTextWriter(profileFileSpec,
				new System.Text.UTF8Encoding(false));
			pXmlTextWriter.Formatting = Formatting.Indented;
			profileDocument.WriteContentTo(pXmlTextWriter);
			pXmlTextWriter.Close();
		}
		catch (XmlException e) {
			System.Windows.Forms.MessageBox.Show(
				"Warning - " + e.Message, "XMLNetProfile");
			pResult = false;
		}
		return pResult;
	}
	/// <summary>*********************
	/// This method gets a boolean setting from the profile. 
	/// </summary>
	/// <param name="entry">element or array</param>
	/// <param name="defaultValue">What to return on errors</param>
	/// <returns></returns>
    public bool ReadBool(string entry, bool defaultValue)
    {
		bool pResult = false;
		XmlNode pXmlNode = null; // init XmlNode

		pXmlNode = FindEntry(entry); // Locate matching setting.
		pResult = defaultValue;// Prime for not found.
		if (pXmlNode != null) { //If node is valid, convert the string
			// This is an exact, case-sensitive match with "True", the text WriteBool writes. Any
			// other text that is found, including "true", returns false rather than defaultValue.
			if (pXmlNode.InnerText == bool.TrueString)
				pResult = true;
			else
				pResult = false;
		}
		return pResult;
	}
    public bool ReadBool(string entry) 
    {
        return this.ReadBool(entry, false);
	}

	/// <summary>*********************
	/// The ReadInt method obtains an integer value from the XML profile.
	/// </summary>
	/// <param name="entry">setting name</param>
	/// <param name="defaultValue">What do return on errors</param>
	/// <returns></returns>
    public int ReadInt(string entry, int defaultValue)
    {
		XmlNode pXmlNode = null; // init XmlNode
		pXmlNode = FindEntry(entry); // Locate matching setting.
		int pResult = defaultValue; // Prime for not found.
		// TryParse sets pResult to 0 on failure, so the default has to be restored. Parsing uses
		// the current culture, as WriteInt does.
		if (pXmlNode != null && !int.TryParse(pXmlNode.InnerText, out pResult))
			pResult = defaultValue;
		return pResult;
	}
    public int ReadInt(string entry)
    { 
        return this.ReadInt(entry, 0);
	}

	/// <summary>
	/// This method retrieves a double datatype rather than a 
	/// boolean datatype. 
	/// </summary>
	/// <param name="entry">setting name</param>
	/// <param name="defaultValue">What do return on errors</param>
	/// <returns></returns>
    public double ReadDouble(string entry, double defaultValue)
    {
		XmlNode pXmlNode = null; // init XmlNode.
		pXmlNode = FindEntry(entry); // Locate matching setting.
		double pResult = defaultValue; // Prime for not found.
		// The invariant culture matches WriteDouble, so "1.5" reads the same under any locale.
		// AllowThousands also accepts "1,234.5" as 1234.5.
		if (pXmlNode != null && !double.TryParse(pXmlNode.InnerText,
				NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out pResult))
			pResult = defaultValue;
		return pResult;
	}
    public double ReadDouble(string entry)
    {
        return this.ReadDouble(entry, 0);
	}

	/// <summary>
	/// In addition to bool, int, and double XML profiles understand character
	/// strings. This method retrieves the string datatype. Setting 
	/// can be specified using either of the two specification/pathing 
	/// styles; that is, complex or simple. 
	/// </summary>
	/// <param name="entry">Setting name</param>
	/// <param name="defaultValue">What do return on errors</param>
	/// <returns></returns>
    public string ReadString(string entry, string defaultValue)
    {
		String pResult = null;
		XmlNode pXmlNode = null; // init XmlNode.
		pXmlNode = FindEntry(entry); // Locate matching setting.
		pResult = defaultValue; // Prime for not found.
		// An element that exists but is empty returns "", not defaultValue.
		if (pXmlNode != null)
			pResult = pXmlNode.InnerText;
		return pResult;
	}
    public string ReadString(string entry) 
    {
        return ReadString(entry, "");
    }


	/// <summary>
	/// Writes a bool setting to the XML profile.
	/// </summary>
	/// <param name="entry">Setting name</param>
	/// <param name="value">Setting value</param>
    public void WriteBool(string entry, bool value)
    {
		// bool.ToString gives "True" or "False", the forms ReadBool compares against.
		WriteString(entry, value.ToString());
	}
	/// <summary>
	/// Int
	/// </summary>
	/// <param name="entry">Setting name</param>
	/// <param name="value">Setting value</param>
	public void WriteInt(string entry, int value) {
		WriteString(entry, value.ToString());
	}
	/// <summary>
	/// double datatypes to XML profile.
	/// </summary>
	/// <param name="entry">Setting name</param>
	/// <param name="value">Setting value</param>
	public void WriteDouble(string entry, double value) {
		WriteString(entry, value.ToString(CultureInfo.InvariantCulture));
	}
	/// <summary>
	/// Strings are the foundational datatype in XML profiles;
	/// you can store any data you want by converting it into a string datatype.
	/// </summary>
	/// <param name="entry">"topic/option", for example</param>
	/// <param name="value">Value to set</param>
    public void WriteString(string entry, string value)
    {
		SetEntry(entry, value);
	}


	/// <summary>******************************************************
	/// FindEntry() locates the setting and returns its XmlNode representation;
	/// another similar method writes settings to the XML profile.
    /// </summary>
	/// <param name="entry"></param>
	/// <returns></returns>
	public XmlNode FindEntry(string entry) {
		XmlNode pXmlNode, pNode = null;
		StringCollection tPath = null;
		StringEnumerator tStrEnum = null;
		char[] tChar = null;
		string pPathItem = null;

		pNode = null;
		tStrEnum = null;
		pXmlNode = null;
		tPath = new StringCollection();
		tChar = new char[] { '/' };
		pNode = profileDocument.DocumentElement;
		// The section is looked up among the children of the root element, and the root's own name
		// is never checked. Example: section "Options" with the simple entry "Display/Width" walks
		// Options, then Display, then Width.
		tPath.Add(sectionName);
		if (simplePath)
			tPath.AddRange(entry.Split(tChar));
		else
			tPath.Add(entry);

		tStrEnum = tPath.GetEnumerator();
		while (tStrEnum.MoveNext()) {
			pPathItem = tStrEnum.Current;
			// Once a step misses, pNode stays null and later segments are skipped. A partial match
			// therefore returns null, and so does a document with no root.
			if (pNode != null) {
				pXmlNode = pNode.FirstChild;
				while (pXmlNode != null) {
					// The first child with a matching name wins, and later siblings with the same
					// name are never reached. An empty segment, as from "a//b", matches nothing.
					if (pXmlNode.Name == pPathItem)
						break;
					pXmlNode = pXmlNode.NextSibling;
				}
				pNode = pXmlNode;
			}
		}
		return pNode;
	}


	/// <summary>******************************************
	/// SetEntry is useful in developing profiles
	/// including the initial state for program option settings.
	/// </summary>
	/// <param name="entry">"topic/option", for example</param>
	/// <param name="innerText">Value to set</param>
	public void SetEntry(string entry, string innerText) {
		XmlNode pXmlNode, pNode = null;
		StringCollection tPath = null;
		StringEnumerator tStrEnum = null;
		string pPathItem = null;
		char[] tChar = null;

		pNode = null;
		tStrEnum = null;
		pPathItem = null;
		pXmlNode = null;
		tPath = new StringCollection();
		tChar = new char[] { '/' };
		pNode = profileDocument.DocumentElement;
		// An empty document gets a "profile" root so that the section has a parent.
		if (pNode == null) {
			pNode = profileDocument.CreateElement("profile");
			profileDocument.AppendChild(pNode);
		}
		tPath.Add(sectionName);
		if (simplePath)
			tPath.AddRange(entry.Split(tChar));
		else
			tPath.Add(entry);

		tStrEnum = tPath.GetEnumerator();
		while (tStrEnum.MoveNext()) {
			pPathItem = tStrEnum.Current;
			pXmlNode = pNode.FirstChild;
			while (pXmlNode != null) {
				if (pXmlNode.Name == pPathItem)
					break;
				pXmlNode = pXmlNode.NextSibling;
			}
			// Missing elements along the path are created, so writing "Display/Width" on an empty
			// profile builds profile, Options, Display and Width.
			if (pXmlNode == null) {
				pXmlNode = profileDocument.CreateElement(pPathItem);
				pNode.AppendChild(pXmlNode);
			}
			pNode = pXmlNode;
		}
		// Setting InnerText replaces all children of the target, so writing to an element that
		// holds nested settings removes them.
		pNode.InnerText = innerText;
	}
}
