/*
 * Holds a mod's name, author, description and version for each language, plus an optional preview
 * image, stored as desc.xml and image.png in a mod directory. One constructor loads an existing
 * directory; the other takes in-memory entries and a source image, which Save copies in. Save
 * shrinks an image larger than 256×256 to fit while keeping its aspect ratio, then points
 * _imagePath at the copy so it is written only once. The properties read the entry for the current
 * UI language, or else the first stored entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Xml;
using Nemerle.Collections;

namespace Stalker_Mod_Manager {
  internal class ModMetadata {
    public class Meta {
      public String Author, Description, Name, Version;

      public Meta (String Author, String Description, String Name, String Version) {
        this.Version = Version;
        this.Name = Name;
        this.Description = Description;
        this.Author = Author;
      }

      public Meta () {
        Author = "";
        Description = "";
        Name = "";
        Version = "";
      }
    }

    private const String _txtName = "desc.xml";
    private const String _imgName = "image.png";
    private const Int32 _imgW = 256;
    private const Int32 _imgH = 256;
    /// <summary>
    /// Keyed by two-letter language code, as read from each meta element's language attribute.
    /// </summary>
    private Hashtable<String, Meta> _metaMap;
    private String _imagePath;
    /// <summary>
    /// True only while _imagePath names a source image that Save has not yet copied; loading from a
    /// directory leaves it false.
    /// </summary>
    private Boolean _imageIsNotProcessed;

    public ModMetadata (String dir) {
      Load(dir);
    }

    public ModMetadata (Hashtable<String, Meta> metaMap, String imagePath) {
      // Copies the entries so later changes to the caller's map don't reach this object, though
      // the Meta objects themselves are shared.
      _metaMap = new Hashtable<String, Meta>(metaMap);
      _imagePath = imagePath;
      if (null != _imagePath)
        _imageIsNotProcessed = true;
    }

    public String Author {
      get { return LocMeta.Author; }
    }

    public String Description {
      get { return LocMeta.Description; }
    }

    public String Name {
      get { return LocMeta.Name; }
    }

    public String Version {
      get { return LocMeta.Version; }
    }

    public Image Image {
      get {
        try {
          // A missing or unreadable file yields null instead of an exception. Each get builds a
          // new Bitmap, which the caller must dispose.
          return new Bitmap(_imagePath);
        }
        catch (Exception) {
          return null;
        }
      }
    }

    public void Save (String dir) {
      var txtPath = Path.Combine(dir, _txtName);
      using (XmlTextWriter writer = new XmlTextWriter(txtPath, System.Text.Encoding.UTF8)) {
        writer.Formatting = Formatting.Indented;
        writer.IndentChar = '\t';
        writer.Indentation = 1;
        WriteXml(writer);
      }
      if (_imageIsNotProcessed) {
        _imageIsNotProcessed = false;
        String to = Path.Combine(dir, _imgName);
        using (Bitmap bmp = new Bitmap(_imagePath)) {
          if (bmp.Width <= _imgW && bmp.Height <= _imgH) {
            Save(bmp, to);
          }
          else {
            System.Diagnostics.Debug.Assert(bmp.Width < 8388607);
            System.Diagnostics.Debug.Assert(bmp.Height < 8388607);
            System.Diagnostics.Debug.Assert(bmp.Height < Int32.MaxValue / bmp.Width);
            // Compares height/width against 256/256 without dividing. A 1024×512 image gives
            // 131072 < 262144 and becomes 256×128; a 512×1024 image takes the else branch and
            // becomes 128×256.
            if (checked(_imgH * bmp.Height < _imgW * bmp.Width)) {
              using (Bitmap res = bmp.Resize(_imgW, checked(_imgH * bmp.Height) / bmp.Width)) {
                Save(res, to);
              }
            }
            else
              using (Bitmap res = bmp.Resize(checked(_imgW * bmp.Width) / bmp.Height, _imgH)) {
                Save(res, to);
              }
          }
        }
        // Later saves and Image reads use the resized copy in dir.
        _imagePath = to;
      }
    }

    private void Load (String dir) {
      using (XmlTextReader reader = new XmlTextReader(Path.Combine(dir, _txtName))) {
        // With no resolver, the reader fetches no external DTDs or entities.
        reader.XmlResolver = null;
        ReadXml(reader);
      }
      // This path is set whether or not the file exists; in that case Image returns null.
      _imagePath = Path.Combine(dir, _imgName);
    }

    private static void Save (Bitmap bmp, String to) {
      bmp.Save(to, ImageFormat.Png);
    }

    private void WriteXml (XmlWriter writer) {
      Action<String, Meta> WriteMeta = (lang, meta) => {
        writer.WriteStartElement("meta");
        writer.WriteAttributeString("language", lang);
        writer.WriteElementString("name", meta.Name);
        writer.WriteElementString("author", meta.Author);
        writer.WriteElementString("description", meta.Description);
        writer.WriteElementString("version", meta.Version);
        writer.WriteEndElement();
      };
      writer.WriteStartDocument();
      writer.WriteStartElement("metas");
      // Entries are written in the map's enumeration order, one meta element each.
      foreach (KeyValuePair<String, Meta> pair in _metaMap)
        WriteMeta(pair.Key, pair.Value);
      writer.WriteEndElement();
      writer.WriteEndDocument();
    }

    private void ReadXml (XmlReader reader) {
      _metaMap = new Hashtable<String, Meta>();
      reader.MoveToContent();
      while (reader.Read()) {
        if (XmlNodeType.Element == reader.NodeType && "meta" == reader.Name) {
          KeyValuePair<String, Meta> entry = ReadMeta(reader);
          // Add throws on a repeated language. That includes two meta elements without the
          // attribute, since both default to 'en'.
          _metaMap.Add(entry.Key, entry.Value);
        }
      }
    }

    private static KeyValuePair<String, Meta> ReadMeta (XmlReader reader) {
      String locale = reader.GetAttribute("language");
      if (null == locale)
        locale = "en";
      Meta meta = new Meta();
      while (reader.Read() && !(XmlNodeType.EndElement == reader.NodeType)) {
        // Other child elements are ignored, and any field absent from the XML keeps Meta's
        // empty-string default.
        if (XmlNodeType.Element == reader.NodeType) {
          switch (reader.Name) {
            case "author":
              meta.Author = reader.ReadString();
              break;
            case "description":
              meta.Description = reader.ReadString();
              break;
            case "name":
              meta.Name = reader.ReadString();
              break;
            case "version":
              meta.Version = reader.ReadString();
              break;
          }
        }
      }
      return new KeyValuePair<String, Meta>(locale, meta);
    }

    private Meta LocMeta {
      get {
        String key = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // Example: with 'de' and 'en' stored, a German UI gets 'de' and a French UI gets the first
        // entry enumerated. With nothing stored, the result is an empty Meta.
        if (0 == _metaMap.Count)
          return new Meta();
        else if (_metaMap.Contains(key))
          return _metaMap[key];
        else {
          Dictionary<String, Meta>.ValueCollection.Enumerator values = _metaMap.Values.GetEnumerator();
          return values.MoveNext() ? values.Current : null;
        }
      }
    }
  }
}
