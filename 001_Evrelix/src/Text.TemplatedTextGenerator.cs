using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

namespace Evrelix
{
    /// <summary>
    /// Provides additional text utility members.
    /// </summary>
    public partial class Text
    {
        /// <summary>
        /// Generates text from a templated file.
        /// </summary>
        public sealed class TemplatedTextGenerator
        {
            #region CTOR

            /// <summary>
            /// Initializes a new instance of the <see cref="TemplatedTextGenerator"/> class.
            /// </summary>
            /// <param name="filename">The filename.</param>
            public TemplatedTextGenerator(string filename)
            {
                if (string.IsNullOrEmpty(filename)) { throw new ArgumentException("filename is null or empty."); }
                // Only the path is checked here, and the file is read each time GenerateText runs.
                if (!File.Exists(filename)) { throw new FileNotFoundException(string.Concat("'", filename, "' not found.")); }

                _filename = filename;
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gets the creator.
            /// </summary>
            /// <value>The creator.</value>
            public string Creator
            {
                get { return _creator; }
            }


            /// <summary>
            /// Gets the culture.
            /// </summary>
            /// <value>The culture.</value>
            public string Culture
            {
                get { return _culture; }
            }


            /// <summary>
            /// Gets the date.
            /// </summary>
            /// <value>The date.</value>
            public DateTime Date
            {
                get { return _date; }
            }


            /// <summary>
            /// Gets the description.
            /// </summary>
            /// <value>The description.</value>
            public string Description
            {
                get { return _description; }
            }


            /// <summary>
            /// Gets the rights.
            /// </summary>
            /// <value>The rights.</value>
            public string Rights
            {
                get { return _rights; }
            }


            /// <summary>
            /// Gets the theme.
            /// </summary>
            /// <value>The theme.</value>
            public string Theme
            {
                get { return _theme; }
            }
            #endregion

            #region Public Members

            /// <summary>
            /// Generates the text.
            /// </summary>
            public void GenerateText()
            {
                StringBuilder template;
                XmlTextReader reader = null;

                // The list is rebuilt on every call, so each generation rereads the file and picks
                // new selections.
                this._substitutions = new List<Substitution>();

                #region Parse Config File

                try
                {
                    reader = new XmlTextReader(_filename);
                    // A null resolver stops the reader from fetching external DTDs or entities
                    // named in the file.
                    reader.XmlResolver = null;

                    // ReadInnerXml leaves the reader on the node after the element, which the
                    // loop must then look at before reading on.
                    bool readAhead = false;

                    while (readAhead || reader.Read())
                    {
                        readAhead = false;

                        if (reader.Name == "Creator")
                        {
                            _creator = reader.ReadString();
                        }

                        if (reader.Name == "Culture")
                        {
                            _culture = reader.ReadString();
                        }

                        if (reader.Name == "Date")
                        {
                            string val = reader.ReadString();
                            // If parsing fails, TryParse writes DateTime.MinValue, replacing the
                            // default of the current time.
                            DateTime.TryParse(val, out _date);
                        }

                        if (reader.Name == "Description")
                        {
                            _description = reader.ReadString();
                        }

                        if (reader.Name == "Rights")
                        {
                            // ReadInnerXml keeps any markup inside Rights, while the other text
                            // fields are read as plain strings.
                            _rights = reader.ReadInnerXml().Trim();
                            readAhead = true;
                            continue;
                        }

                        if (reader.Name == "Substitution")
                        {
                            string attribId = reader.GetAttribute("id");
                            string attribTextGroup = reader.GetAttribute("textGroup");
                            string attribMinSelect = reader.GetAttribute("minSelect");
                            int minSelect = 0;

                            if (!string.IsNullOrEmpty(attribMinSelect))
                            {
                                // A missing or non-numeric minSelect leaves it at 0; a missing
                                // maxSelect below takes minSelect, and a non-numeric one is 0.
                                int.TryParse(attribMinSelect, out minSelect);
                            }

                            attribMinSelect = reader.GetAttribute("maxSelect");

                            int maxSelect = minSelect;

                            if (!string.IsNullOrEmpty(attribMinSelect))
                            {
                                int.TryParse(attribMinSelect, out maxSelect);
                            }

                            // The group and id attributes are required, because the constructor
                            // throws when either is missing or empty.
                            Substitution sub = new Substitution(attribTextGroup, attribId, minSelect, maxSelect);

                            this._substitutions.Add(sub);
                        }

                        if (reader.Name == "Template")
                        {
                            this._template = reader.ReadString();
                        }

                        if (reader.Name == "Theme")
                        {
                            _theme = reader.ReadString();
                        }
                        
                        // Selections are drawn when Data opens, so only Substitution elements that
                        // come before Data get one; the rest keep selection 0.
                        if (reader.Name == "Data" && reader.IsStartElement() && this._substitutions.Count > 0)
                        {
                            Random rnd = new Random(unchecked((int)DateTime.Now.Ticks));
                            int scanSub;

                            for (scanSub = 0; scanSub < this._substitutions.Count; ++scanSub)
                            {
                                Substitution sub = this._substitutions[scanSub];

                                // The upper bound of Next is exclusive, so adding 1 makes
                                // maxSelect itself a possible selection.
                                sub.Selection = rnd.Next(sub.MinSelection, sub.MaxSelection + 1);
                                this._substitutions[scanSub] = sub;
                            }

                            rnd = null;
                        }

                        if (reader.Name == "Text" && this._substitutions.Count > 0)
                        {
                            string attribGroup = reader.GetAttribute("group");
                            string attribId = reader.GetAttribute("id");
                            int idNumeric = 0;

                            if (!string.IsNullOrEmpty(attribId))
                            {
                                // A missing or non-numeric id counts as 0, which matches a
                                // substitution whose selection is 0.
                                int.TryParse(attribId, out idNumeric);
                            }

                            string text = reader.ReadInnerXml().Trim();
                            readAhead = true;
                            int scanSub;

                            for (scanSub = 0; scanSub < this._substitutions.Count; ++scanSub)
                            {
                                Substitution sub = this._substitutions[scanSub];

                                // Only the first substitution in the group with the matching
                                // selection takes the text, and a later Text with the same group
                                // and id replaces it.
                                if (sub.Group == attribGroup && sub.Selection == idNumeric)
                                {
                                    sub.SelectionText = text;
                                    this._substitutions[scanSub] = sub;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                }

                #endregion

                #region Generate Content


                // If the file has no Template element, generation starts from an empty string.
                template = new StringBuilder(this._template);

                if (this._substitutions.Count > 0)
                {
                    int scanSub;

                    for (scanSub = 0; scanSub < _substitutions.Count; ++scanSub)
                    {
                        Substitution sub = _substitutions[scanSub];

                        // Every "%ID%" occurrence is replaced; a substitution whose selection
                        // matched no Text inserts an empty string.
                        template.Replace("%" + sub.ID + "%", sub.SelectionText);
                    }
                }

                // Releasing the list means the substitutions exist only for the length of one
                // GenerateText call.
                this._substitutions.Clear();
                this._substitutions = null;
                this._text = template.ToString();
                template = null;
                #endregion
            }


            /// <summary>
            /// Returns a <see cref="System.String"/> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String"/> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                // This is empty until GenerateText has run at least once.
                return _text;
            }
            #endregion

            #region Private Members

            /// <summary>
            /// Creator value.
            /// </summary>
            private string _creator = string.Empty;

            /// <summary>
            /// Text culture info.
            /// </summary>
            private string _culture = string.Empty;

            /// <summary>
            /// The date value.
            /// </summary>
            private DateTime _date = DateTime.Now;

            /// <summary>
            /// Description value.
            /// </summary>
            private string _description = string.Empty;

            /// <summary>
            /// The filename value.
            /// </summary>
            private string _filename = string.Empty;

            /// <summary>
            /// Rights value.
            /// </summary>
            private string _rights = string.Empty;

            /// <summary>
            /// The template text.
            /// </summary>
            private string _template = string.Empty;

            /// <summary>
            /// The generated text.
            /// </summary>
            private string _text = string.Empty;

            /// <summary>
            /// The theme value.
            /// </summary>
            private string _theme = string.Empty;

            #region Substitution Class

            /// <summary>
            /// A subsitution definition.
            /// </summary>
            private sealed class Substitution
            {
                /// <summary>
                /// Gets or sets the group.
                /// </summary>
                /// <value>The group.</value>
                public string Group
                {
                    get { return _group; }
                    set { _group = value; }
                }


                /// <summary>
                /// Gets or sets the id.
                /// </summary>
                /// <value>The id.</value>
                public string ID
                {
                    get { return _id; }
                    set { _id = value; }
                }


                /// <summary>
                /// Gets or sets the maximum selection.
                /// </summary>
                /// <value>The maximum selection.</value>
                public int MaxSelection
                {
                    get { return _maxSelect; }
                    set { _maxSelect = value; }
                }


                /// <summary>
                /// Gets or sets the minimum selection.
                /// </summary>
                /// <value>The minimum selection.</value>
                public int MinSelection
                {
                    get { return _minSelect; }
                    set { _minSelect = value; }
                }


                /// <summary>
                /// Gets or sets the selection.
                /// </summary>
                /// <value>The selection.</value>
                public int Selection
                {
                    get { return _selection; }
                    set { _selection = value; }
                }


                /// <summary>
                /// Gets or sets the selection text.
                /// </summary>
                /// <value>The selection text.</value>
                public string SelectionText
                {
                    get { return _selectionText; }
                    set { _selectionText = value; }
                }

                #region Private Members

                /// <summary>
                /// The group identifier.
                /// </summary>
                private string _group = string.Empty;

                /// <summary>
                /// The identifier.
                /// </summary>
                private string _id = string.Empty;

                /// <summary>
                /// The maximum permitted substitutions.
                /// </summary>
                private int _maxSelect = 0;

                /// <summary>
                /// The minimum permitted substitutions.
                /// </summary>
                private int _minSelect = 0;

                /// <summary>
                /// The selected substitution.
                /// </summary>
                private int _selection = 0;

                /// <summary>
                /// The text of the selected substitution.
                /// </summary>
                private string _selectionText = string.Empty;
                #endregion

                #region Public Members

                /// <summary>
                /// Initializes a new instance of the <see cref="Substitution"/> class.
                /// </summary>
                /// <param name="group">The group.</param>
                /// <param name="id">The id.</param>
                /// <param name="minSelection">The minimum selection.</param>
                /// <param name="maxSelection">The maximum selection.</param>
                public Substitution(string group, string id, int minSelection, int maxSelection)
                {
                    // This is the check that makes missing group or id attributes fail the parse.
                    if (string.IsNullOrEmpty(group)) { throw new ArgumentException("group is null or empty."); }
                    if (string.IsNullOrEmpty(id)) { throw new ArgumentException("id is null or empty."); }

                    this._group = group;
                    this._id = id;
                    this._maxSelect = maxSelection;
                    this._minSelect = minSelection;
                }

                #endregion
            }

            /// <summary>
            /// Collection of substitutions.
            /// </summary>
            private List<Substitution> _substitutions;
            #endregion
            #endregion
        }
    }
}
