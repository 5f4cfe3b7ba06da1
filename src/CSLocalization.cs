using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace ZendaTix
{
  /// <summary>
  /// This is the localization class
  /// </summary>
  public class CSLocalization
  {
    // Identifies translatable string in a string.
    private const string Albl = "albl_";

    /// <summary>
    /// Declaration of LocalizationCallback
    /// </summary>
    /// <param name="localization">Instance of the CS Localization class</param>
    /// <param name="obj">Object to localize</param>
    private delegate void LocalizationCallback(CSLocalization localization, object obj);

    // These callbacks are used to localize known types.
    private readonly Dictionary<Type, LocalizationCallback> translators;
    
    // These fields are initalized by the constructor.
    private string language;
    /// <summary>
    /// After the constructor this is never null. If reading fails it is an empty table, and every
    /// text then passes through unchanged.
    /// </summary>
    private Ail localAil;

    /// <summary>
    /// Initializes a new instance of the <see cref="CSLocalization"/> class.
    /// </summary>
    /// <param name="language">The language of the application.</param>
    /// <param name="stream">stream containing the ail file of the application</param>
    public CSLocalization(Constants.ELanguage language, Stream stream)
    {
      // The constructor swallows every failure, so callers always get a usable object and never
      // see an exception from here.
      this.translators = new Dictionary<Type, LocalizationCallback>();
      try
      {
        // ToString gives the member name, for example "plk", which is the key used in each label
        // section.
        this.language = language.ToString();
      }
      catch
      {
        this.language = "NONE";
      }

      try
      {
        // Reading disposes a StreamReader around the stream, which also closes the caller's
        // stream.
        this.localAil = new Ail(stream);
      }
      catch
      {
        this.localAil = new Ail();
      }

      try
      {
        // If this fails partway, only the callbacks registered before the failure take effect.
        this.Initialize();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Gets translated text from ail
    /// </summary>
    /// <param name="text">stringKey</param>
    /// <returns>translated text</returns>
    public string GetText(string text)
    {
      string returnvalue = text;

      // An empty key is returned unchanged. A key with no entry, or with no entry for this
      // language, is also returned as it is.
      if (text != string.Empty)
      {
        if (this.localAil.ContainsKey(text) && this.localAil[text].ContainsKey(this.language))
        {
          returnvalue = this.localAil[text][this.language];
        }
        else
        {
          returnvalue = text;
        }
      }

      return returnvalue;
    }

    /// <summary>
    /// Gets translated text from ail
    /// </summary>
    /// <param name="text">the albl_ string</param>
    /// <param name="textEnglish">string in English that is used when the albl_ cannot be found</param>
    /// <returns>
    /// translated text
    /// </returns>
    public string GetText(string text, string textEnglish)
    {
      string translation = this.GetText(text);
      // A missing entry shows up as the unchanged key. For example, GetText("albl_OK", "OK")
      // returns "OK" when no entry exists in this language.
      return translation.StartsWith(Albl) ? textEnglish : translation;
    }

    /// <summary>
    /// Localizes a control.
    /// </summary>
    /// <param name="control">The control to localize.</param>
    public void Localize(Control control)
    {
      // Localize the control itself.
      if (control is Form)
      {
        var form = (Form) control;

        // Check if this form has a menu.
        if (form.Menu != null)
        {
          // Only the older MainMenu is reached through Form.Menu. A MenuStrip is a child control
          // and is handled by the loop below.
          foreach (MenuItem item in form.Menu.MenuItems)
          {
            this.Localize(item);
          }
        }
      }

      // Localize all the child controls.
      foreach (Control child in control.Controls)
      {
        // Children are localized before the control itself, and recursion goes as deep as the
        // controls are nested.
        this.Localize(child);
      }

      // Localize context menus.
      if (control.ContextMenu != null)
      {
        this.LocalizeObject(control.ContextMenu);
      }

      if (control.ContextMenuStrip != null)
      {
        this.LocalizeObject(control.ContextMenuStrip);
      }

      this.LocalizeObject(control);
    }

    /// <summary>
    /// Localizes a menu item.
    /// </summary>
    /// <param name="menuItem">The menu item.</param>
    public void Localize(MenuItem menuItem)
    {
      foreach (MenuItem item in menuItem.MenuItems)
      {
        this.Localize(item);
      }

      this.LocalizeObject(menuItem);
    }
    
    /// <summary>
    /// Localizes a string.
    /// </summary>
    /// <param name="stringForLocalization">The string.</param>
    /// <returns>localized string</returns>
    private string GetString(string stringForLocalization)
    {
      string returnValue = stringForLocalization;

      // Only texts starting with the albl_ prefix are looked up; any other text is left as it is.
      // A language of "NONE" turns translation off.
      if (stringForLocalization != null && stringForLocalization.StartsWith(Albl)
                                && language != null && !StringComparer.OrdinalIgnoreCase.Equals(this.language, "NONE"))
      {
        returnValue = this.GetText(stringForLocalization);
      }

      return returnValue;
    }

    /// <summary>
    /// Registers the localization callbacks for the known types.
    /// </summary>
    private void Initialize()
    {
      // These types have a Text property which can be translated.
      Type[] textTypes = new Type[]
             {
              typeof(Button), typeof(CheckBox), typeof(Form), typeof(GroupBox),
              typeof(Label), typeof(MenuItem), typeof(RadioButton), typeof(TextBox),
              typeof(TabPage)
             };

      // Each of these types gets its Text property read and written through reflection.
      this.RegisterLocalizationCallback(new Util.PropertyLocalizer("Text").Localize, textTypes);

      // Localize tool strips.
      Type[] toolStripTypes = new Type[] { typeof(ToolStrip), typeof(MenuStrip), typeof(ContextMenu) };
      this.RegisterLocalizationCallback(Util.LocalizeToolStrip, toolStripTypes);

      // Localize controls using a list view.
      Type[] listControlTypes = new Type[]
              {
              typeof(CheckedListBox), typeof(ComboBox), typeof(ListBox), typeof(ListControl), typeof(ListView), typeof(TreeView),
              };
      // ListControl is registered so that a list control derived from it, but not from any type
      // listed here, still finds a callback.
      this.RegisterLocalizationCallback(Util.LocalizeListControl, listControlTypes);

      // Localize datagridviews.
      Type[] dataGridViewTypes = new Type[] { typeof(DataGridView) };
      this.RegisterLocalizationCallback(Util.LocalizeDataGridView, dataGridViewTypes);

      // Localization of ImageCombobox is disabled.
      Type[] imageComboboxTypes = new Type[] { };
      // The array is empty, so this registers nothing.
      this.RegisterLocalizationCallback(Util.LocalizeImageListComboBox, imageComboboxTypes);

      // Ignore these types.
      Type[] ignoredTypes = new Type[]
              {
                  typeof(FlowLayoutPanel), typeof(TableLayoutPanel), typeof(HScrollBar), typeof(VScrollBar)
              };
      // A null callback marks a type as handled with nothing to do. LocalizeObject stops there
      // instead of walking on to base types, but the children of these types are still visited by
      // Localize.
      this.RegisterLocalizationCallback(null, ignoredTypes);
    }

    /// <summary>
    /// Localizes the specified object.
    /// </summary>
    /// <param name="obj">The object.</param>
    private void LocalizeObject(object obj)
    {
      // Walks from the runtime type up through its base types, so the most derived registered type
      // wins. For example, a class derived from Button uses the Button callback. System.Object
      // itself is never looked up.
      for (var type = obj.GetType(); type.BaseType != null; type = type.BaseType)
      {
        if (this.translators.TryGetValue(type, out LocalizationCallback callback))
        {
          if (callback == null)
          {
            break;
          }

          callback(this, obj);
          return;
        }
      }
    }

    /// <summary>
    /// Registers the localization callback.
    /// </summary>
    /// <param name="cb">The callback.</param>
    /// <param name="types">The types for which to register this callback.</param>
    private void RegisterLocalizationCallback(LocalizationCallback cb, params Type[] types)
    {
      foreach (var type in types)
      {
        if (type != null)
        {
          // Registering a type again replaces its earlier callback.
          this.translators[type] = cb;
        }
      }
    }

    /// <summary>
    /// This class represents the Ail for the application
    /// </summary>
    private class Ail : Dictionary<string, Dictionary<string, string>>
    {
      private readonly Regex parseLabel;
      private readonly Regex parseLanguageCode;
      private readonly Regex parseTranslateText;

      /// <summary>
      /// Initializes a new instance of the <see cref="Ail"/> class.
      /// </summary>
      /// <param name="stream">stream containing the ail</param>
      public Ail(Stream stream) : this()
      {
        this.ReadAil(stream);
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Ail"/> class.
      /// </summary>
      public Ail()
      {
        // Takes the first three-letter code in double quotes on the line.
        this.parseLanguageCode = new Regex(@"""[a-zA-Z]{3}""");
        // The text is the last quoted argument before the closing ");". It cannot contain a double
        // quote character.
        this.parseTranslateText = new Regex(", \"([^\"]*)\"\\);");
        // With no match, this yields an empty label name.
        this.parseLabel = new Regex(@"albl_\w*");
      }

      private string EscapeLikeALiteral(string src)
      {
        // Turns backslash escapes from the file into real characters, for example a backslash
        // followed by n becomes a line break. Escapes not listed here are left as typed.
        return Regex.Replace(src, @"\\(?<simple>['""\\0abfnrtv])", match =>
        {
          switch (match.Groups["simple"].Value)
          {
            case "'":
              return "\'";
            case "\"":
              return "\"";
            case "\\":
              return "\\";
            case "0":
              return "\0";
            case "a":
              return "\a";
            case "b":
              return "\b";
            case "f":
              return "\f";
            case "n":
              return "\n";
            case "r":
              return "\r";
            case "t":
              return "\t";
            case "v":
              return "\v";
            default:
              // Unreachable, because the pattern captures only the characters handled above.
              throw new InvalidOperationException();
          }
        });
      }

      /// <summary>
      /// Get the name of the label
      /// </summary>
      /// <param name="currentLine">Line read from .ail</param>
      /// <returns>Label name</returns>
      private string GetLabelName(string currentLine)
      {
        return this.parseLabel.Match(currentLine).Groups[0].Value;
      }

      /// <summary>
      /// Get the section that contains all translation for the string of the label
      /// </summary>
      /// <param name="streamReader">Reader for the file</param>
      /// <param name="section">Out dictionary that contains languagecode as key and text as value</param>
      private void GetLabelSection(TextReader streamReader, ref Dictionary<string, string> section)
      {
        string currentLine = string.Empty;
        // Reads up to the line that closes the section. If the stream ends first, ReadLine returns
        // null and the resulting exception ends the whole read in ReadAil, keeping the labels
        // stored so far.
        while (!currentLine.Contains("};"))
        {
          currentLine = streamReader.ReadLine();
          // Only lines of this form carry a translation; all other lines in the section are
          // skipped.
          if (currentLine.Contains("entry = (\""))
          {
            string languageCode = string.Empty;
            string translateText = string.Empty;
            try
            {
              var languagesMatches = this.parseLanguageCode.Match(currentLine);
              var translateTextMatches = this.parseTranslateText.Match(currentLine);
              languageCode = languagesMatches.Groups[0].Value.Replace("\"", string.Empty);
              translateText = translateTextMatches.Groups[1].Value;
            }
            catch
            {
              languageCode = string.Empty;
              translateText = string.Empty;
            }

            if (languageCode != string.Empty)
            {
              // Add throws when one section repeats a language code. That ends the whole read, so
              // this label and every later one are lost.
              section.Add(languageCode, EscapeLikeALiteral(translateText));
            }
          }
        }
      }

      /// <summary>
      /// read ail from stream
      /// </summary>
      /// <param name="stream">stream containing the ail file of the application</param>
      private void ReadAil(Stream stream)
      {
        try
        {
          using (StreamReader streamReader = new StreamReader(stream))
          {
            this.ReadLabelDataFromFile(streamReader);
          }
        }
        catch
        {
        }
      }

      /// <summary>
      /// Reads the labels from file.
      /// </summary>
      /// <param name="streamReader">The stream reader.</param>
      private void ReadLabelDataFromFile(StreamReader streamReader)
      {
        while (!streamReader.EndOfStream)
        {
          string currentLine = streamReader.ReadLine();

          if (currentLine != null)
          {
            if (currentLine.Contains("string_utf8"))
            {
              string labelName = this.GetLabelName(currentLine);

              Dictionary<string, string> localizingSection = new Dictionary<string, string>();
              // This consumes the section's lines, so the outer loop resumes after its closing
              // line.
              this.GetLabelSection(streamReader, ref localizingSection);

              // The first definition of a label wins. Later duplicates are still read, which
              // advances the reader, but are then dropped.
              if (!this.ContainsKey(labelName))
              {
                this.Add(labelName, localizingSection);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Offers methods to localize frequently used controls.
    /// </summary>
    [SuppressMessage(
      "StyleCop.CSharp.MaintainabilityRules",
      "SA1402:FileMayOnlyContainASingleClass",
      Justification = "Both parent and child class belong together")]
    private class Util
    {
      /// <summary>
      /// Localize data grid views
      /// </summary>
      /// <param name="localization">The localization for the control.</param>
      /// <param name="obj">The control.</param>
      public static void LocalizeDataGridView(CSLocalization localization, object obj)
      {
        Control control = obj as Control;

        if (control == null)
        {
          return;
        }

        // This callback is registered only for DataGridView, so the cast holds.
        var dataGridView = (DataGridView)control;
        PropertyLocalizer propertyLocalizer = new PropertyLocalizer("HeaderText");
        PropertyLocalizer propertyLocalizerTooltip = new PropertyLocalizer("ToolTipText");

        for (int i = 0; i < dataGridView.Columns.Count; i++)
        {
          propertyLocalizer.Localize(localization, dataGridView.Columns[i]);
          propertyLocalizerTooltip.Localize(localization, dataGridView.Columns[i]);
        }

        for (int x = 0; x < dataGridView.Columns.Count; x++)
        {   
          DataGridViewColumn dataGridViewColumn = dataGridView.Columns[x];
          if (dataGridViewColumn is DataGridViewComboBoxColumn)
          {
            var comboboxColumn = (DataGridViewComboBoxColumn)dataGridViewColumn;
            for (int i = 0; i < comboboxColumn.Items.Count; i++)
            {
              // Items that are not strings give null and are left untouched.
              string actualString = localization.GetString(comboboxColumn.Items[i] as string);
              if (actualString != null)
              {
                comboboxColumn.Items[i] = actualString;
              }
            }
          }
          else if (dataGridViewColumn is DataGridViewButtonColumn)
          {
            var buttonColumn = (DataGridViewButtonColumn)dataGridViewColumn;
            string actualString = localization.GetString(buttonColumn.Text);
            if (actualString != null)
            {
              buttonColumn.Text = actualString;
            }
          }
        }
      }

      /// <summary>
      /// Localize Image list combobox
      /// </summary>
      /// <param name="localization">The localization for the control.</param>
      /// <param name="obj">The image combo box.</param>
      public static void LocalizeImageListComboBox(CSLocalization localization, object obj)
      {
      }

      /// <summary>
      /// Localize list control
      /// </summary>
      /// <param name="localization">The localization for the control.</param>
      /// <param name="obj">The control.</param>
      public static void LocalizeListControl(CSLocalization localization, object obj)
      {
        Control control = obj as Control;

        if (control == null)
        {
          return;
        }

        if (control is ComboBox)
        {
          var comboBox = (ComboBox)control;
          // A failure on one item is swallowed so the remaining items are still translated.
          // Non-string items, such as bound objects, are skipped.
          for (int i = 0; i < comboBox.Items.Count; i++)
          {
            try
            {
              if (comboBox.Items[i] is string)
              {
                string actualString = localization.GetString(comboBox.Items[i].ToString());
                if (actualString != null)
                {
                  comboBox.Items[i] = actualString;
                }
              }
            }
            catch (Exception)
            {
            }
          }

          return;
        }
        else if (control is ListBox)
        {
          // CheckedListBox derives from ListBox and is handled here.
          var listBox = (ListBox)control;
          for (int i = 0; i < listBox.Items.Count; i++)
          {
            try
            {
              if (listBox.Items[i] is string)
              {
                string actualString = localization.GetString(listBox.Items[i].ToString());
                if (actualString != null)
                {
                  listBox.Items[i] = actualString;
                }
              }
            }
            catch (Exception)
            {
            }
          }

          return;
        }
        else if (control is ListView)
        {
          var lv = (ListView)control;

          // Only the column headers are translated, not the items.
          foreach (ColumnHeader columnHeader in lv.Columns)
          {
            try
            {
              string actualString = localization.GetString(columnHeader.Text);
              if (actualString != null)
              {
                columnHeader.Text = actualString;
              }
            }
            catch (Exception)
            {
            }
          }
        }
        else if (control is TreeView)
        {
          var treeView = (TreeView)control;
          try
          {
            LocalizeTreeNodes(localization, obj, treeView.Nodes);
          }
          catch (Exception)
          {
          }
        }
      }

      /// <summary>
      /// Localize the ToolStrip.
      /// </summary>
      /// <param name="localization">The localization for the ToolStrip.</param>
      /// <param name="obj">The object.</param>
      public static void LocalizeToolStrip(CSLocalization localization, object obj)
      {
        ToolStrip toolStrip = obj as ToolStrip;

        if (obj is ContextMenu)
        {
          foreach (MenuItem item in ((ContextMenu)obj).MenuItems)
          {
            localization.Localize(item);
          }
        }

        if (toolStrip == null)
        {
          return;
        }

        // A breadth-first walk with a queue reaches drop-down items at any depth without
        // recursion.
        Queue<ToolStripItem> queue = new Queue<ToolStripItem>();

        foreach (ToolStripItem item in toolStrip.Items)
        {
          queue.Enqueue(item);
        }

        PropertyLocalizer propertyLocalizer = new PropertyLocalizer("Text");
        PropertyLocalizer propertyLocalizerTooltip = new PropertyLocalizer("ToolTipText");

        while (queue.Count > 0)
        {
          var toolstripItem = queue.Dequeue();

          propertyLocalizerTooltip.Localize(localization, toolstripItem);
          propertyLocalizer.Localize(localization, toolstripItem);

          if (toolstripItem is ToolStripDropDownItem)
          {
            foreach (ToolStripItem subItem in ((ToolStripDropDownItem)toolstripItem).DropDownItems)
            {
              queue.Enqueue(subItem);
            }
          }
          else if (toolstripItem is ToolStripComboBox)
          {
            var comboBox = (ToolStripComboBox)toolstripItem;
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
              try
              {
                // The direct cast throws for an item that is not a string. The exception is caught
                // and the item is left as it is.
                string actualString = localization.GetString((string)comboBox.Items[i]);

                if (actualString != null)
                {
                  comboBox.Items[i] = actualString;
                }
              }
              catch (Exception)
              {
              }
            }
          }
        }
      }

      /// <summary>
      /// Localize tree nodes
      /// </summary>
      /// <param name="localization">The localization for the Tree nodes.</param>
      /// <param name="obj">The object.</param>
      /// <param name="treeNodes">The tree nodes.</param>
      private static void LocalizeTreeNodes(CSLocalization localization, object obj, TreeNodeCollection treeNodes)
      {
        foreach (TreeNode node in treeNodes)
        {
          // Child nodes are handled before their parent, at any depth.
          LocalizeTreeNodes(localization, obj, node.Nodes);

          string actualString = localization.GetString(node.Text);

          if (actualString != null)
          {
            node.Text = actualString;
          }

          actualString = localization.GetString(node.ToolTipText);

          if (actualString != null)
          {
            node.ToolTipText = actualString;
          }
        }
      }

      /// <summary>
      /// Class to localize properties of objects
      /// </summary>
      public class PropertyLocalizer
      {
        private readonly string propertyName;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyLocalizer"/> class.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        public PropertyLocalizer(string property)
        {
          if (property == null)
          {
            throw new ArgumentNullException("propertyName");
          }

          this.propertyName = property;
        }

        /// <summary>
        /// Localize the text
        /// </summary>
        /// <param name="localization">The localization for the controls on the form.</param>
        /// <param name="obj">The object.</param>
        public void Localize(CSLocalization localization, object obj)
        {
          // The property is looked up by name on the runtime type. A type without that property is
          // left alone.
          PropertyInfo propertyInfo = obj.GetType().GetProperty(this.propertyName);

          if (propertyInfo == null)
          {
            return;
          }

          // A property whose value is not a string gives null and is never written.
          string actualString = localization.GetString(propertyInfo.GetValue(obj, null) as string);

          if (actualString != null)
          {
            propertyInfo.SetValue(obj, actualString, null);
          }
        }
      }
    }
  }
}
