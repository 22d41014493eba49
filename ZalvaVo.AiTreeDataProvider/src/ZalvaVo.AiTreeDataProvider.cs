namespace ZalvaVo.Data.AiTree
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Text;
    using System.Xml;
    using System.ComponentModel;
    using ZalvaVo.DoubleFace;
    using ZalvaVo.DoubleFace.Data;
    using ZalvaVo.DoubleFace.Utils;

    /// <summary>
    ///		Composant d'opération logique / de préférence (définit la préférence logique)
    /// </summary>
    public class AiPreference : ZalvaVo.DoubleFace.Data.IXmlProvider
    {
        /// <summary>
        /// Balise XML constitutive des objets AiPreference
        /// </summary>
        public const string XmlTagPreference = "Pref";

        /// <summary>
        /// Nom de l'attribut XML du composant AiPreference : Name
        /// </summary>
        private const string XmlNameAttributeName = "name";

        /// <summary>
        /// Nom de l'attribut XML du composant AiPreference : TypeName
        /// </summary>
        private const string XmlTypeAttributeName = "type";

        /// <summary>
        /// Nom de l'attribut XML du composant AiPreference : Value
        /// </summary>
        private const string XmlValueAttributeName = "value";

        /// <summary>
        ///		Nom de l'objet préférence
        /// </summary>
        public string Name;


        /// <summary>
        ///		Type de valeur
        /// </summary>
        public string TypeName;

        /// <summary>
        ///		Valeur encodée de la préférence
        /// </summary>
        public string Value;


        /// <summary>
        /// Retourne la chaîne XML du composant AiPreference
        /// </summary>
        public string XmlString()
        {
            // Values are XML-encoded and passed as format arguments, so quotes, ampersands or
            // braces in them do not break the output.
            return String.Format("<{0} {1}=\"{2}\" {3}=\"{4}\" {5}=\"{6}\"/>"
                , AiPreference.XmlTagPreference
                , AiPreference.XmlNameAttributeName, aisTextConv.XMLEncode(Name)
                , AiPreference.XmlTypeAttributeName, aisTextConv.XMLEncode(TypeName)
                , AiPreference.XmlValueAttributeName, aisTextConv.XMLEncode(Value));
        }



        #region IXmlProvider Membres

        string ZalvaVo.DoubleFace.Data.IXmlProvider.XmlString
        {
            get
            {
                return XmlString();
            }
        }


        /// <summary>
        /// Accesseur en lecture et écriture du composant AiPreference au format XML
        /// </summary>
        public System.Xml.XmlNode Xml
        {
            get
            {
                // The returned node stays tied to this temporary document through OwnerDocument.
                // Callers must import it before adding it elsewhere, as AiSkin does.
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                System.Xml.XmlNode node;
                System.Xml.XmlAttribute att;
                node = doc.CreateElement(AiPreference.XmlTagPreference);
                att = doc.CreateAttribute(AiPreference.XmlNameAttributeName);
                att.Value = Name;
                node.Attributes.Append(att);
                att = doc.CreateAttribute(AiPreference.XmlTypeAttributeName);
                att.Value = TypeName;
                node.Attributes.Append(att);
                att = doc.CreateAttribute(AiPreference.XmlValueAttributeName);
                att.Value = Value;
                node.Attributes.Append(att);
                att = null;
                doc = null;
                return node;
            }
            set
            {
                // A null node or one with another tag leaves the preference unchanged. A missing
                // attribute becomes an empty string, never null.
                if (value != null && value.Name == AiPreference.XmlTagPreference)
                {
                    XmlAttribute att = value.Attributes[AiPreference.XmlNameAttributeName];
                    this.Name = att != null ? att.Value : string.Empty;
                    att = value.Attributes[AiPreference.XmlTypeAttributeName];
                    this.TypeName = att != null ? att.Value : string.Empty;
                    att = value.Attributes[AiPreference.XmlValueAttributeName];
                    this.Value = att != null ? att.Value : string.Empty;
                }
            }
        }

        #endregion
    }

    /// <summary>
    ///		Composant de définition du skin de l'objet AiTreeData (URL du skin et liste ordonnée des préférences associées)
    /// </summary>
    public class AiSkin : ZalvaVo.DoubleFace.Data.IXmlProvider
    {
        /// <summary>
        /// Balise XML constitutive des objets AiSkin
        /// </summary>
        public const string XmlTagSkin = "Skin";

        /// <summary>
        /// Nom de l'attribut XML du composant AiSkin : Src
        /// </summary>
        private const string XmlSrcAttributeName = "src";

        /// <summary>
        /// Nom de l'attribut XML du composant AiSkin : Name
        /// </summary>
        private const string XmlNameAttributeName = "name";

        private string m_src;
        private string m_name;
        private System.Collections.SortedList m_prefs;

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public AiSkin() : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Constructeur paramétré
        /// </summary>
        public AiSkin(string name, string src)
        {
            m_name = name;
            m_src = src;
        }


        /// <summary>
        ///		Nom du skin à appliquer
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        ///		URL d'application spécifique du skin
        /// </summary>
        public string Src
        {
            get
            {
                return m_src;
            }
            set
            {
                m_src = value;
            }
        }

        /// <summary>
        ///		Liste des préférences applicables à l'interface de l'objet AiTreeData pendant le dessin
        /// </summary>
        public System.Collections.SortedList Preferences
        {
            get
            {
                if (m_prefs == null)
                {
                    m_prefs = new System.Collections.SortedList();
                }
                return m_prefs;
            }
            set
            {
                // The outgoing list is cleared, not just released, so anyone still holding it sees
                // it empty. Assigning the current list back to itself empties it as well.
                if (m_prefs != null)
                {
                    m_prefs.Clear();
                }
                m_prefs = value;
            }
        }


        /// <summary>
        /// Accesseur en lecture seule du composant AiSkin représenté par une chaîne XML
        /// </summary>
        public string XmlString
        {
            get
            {
                System.Text.StringBuilder str = new StringBuilder();
                str.AppendFormat("<{0} {1}=\"{2}\" {3}=\"{4}\""
                    , ZalvaVo.Data.AiTree.AiSkin.XmlTagSkin
                    , ZalvaVo.Data.AiTree.AiSkin.XmlNameAttributeName, aisTextConv.XMLEncode(this.m_name)
                    , ZalvaVo.Data.AiTree.AiSkin.XmlSrcAttributeName, aisTextConv.XMLEncode(this.m_src));

                // With no preferences, the element is self-closing.
                if (m_prefs != null && m_prefs.Count > 0)
                {
                    str.Append(">");
                    ZalvaVo.DoubleFace.Data.IXmlProvider prov;
                    // Preferences are written in the key order of the SortedList, not in insertion
                    // order. Each value must implement IXmlProvider, otherwise the cast gives null
                    // and the call below throws.
                    foreach (object key in m_prefs.Keys)
                    {
                        prov = m_prefs[key] as ZalvaVo.DoubleFace.Data.IXmlProvider;
                        str.Append(prov.XmlString);
                    }
                    str.AppendFormat("</{0}>", ZalvaVo.Data.AiTree.AiSkin.XmlTagSkin);
                }
                else
                    str.Append("/>");
                return str.ToString();
            }
        }


        /// <summary>
        /// Accesseur en lecture et écriture du composant AiSkin au format XML
        /// </summary>
        public System.Xml.XmlNode Xml
        {
            get
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                System.Xml.XmlNode node;
                System.Xml.XmlAttribute att;
                node = doc.CreateElement(ZalvaVo.Data.AiTree.AiSkin.XmlTagSkin);
                att = doc.CreateAttribute(ZalvaVo.Data.AiTree.AiSkin.XmlNameAttributeName);
                att.Value = this.m_name;
                node.Attributes.Append(att);
                att = doc.CreateAttribute(ZalvaVo.Data.AiTree.AiSkin.XmlSrcAttributeName);
                att.Value = this.m_src;
                node.Attributes.Append(att);

                if (m_prefs != null && m_prefs.Count > 0)
                {
                    foreach (object key in m_prefs.Keys)
                    {
                        // Here every value must be an AiPreference; any other type throws
                        // InvalidCastException.
                        AiPreference ipref = (AiPreference)m_prefs[key];
                        node.AppendChild(doc.ImportNode(ipref.Xml, true));
                    }
                }
                return node;
            }
            set
            {
                if (value != null && value.Name == ZalvaVo.Data.AiTree.AiSkin.XmlTagSkin)
                {
                    XmlAttribute att = value.Attributes[ZalvaVo.Data.AiTree.AiSkin.XmlNameAttributeName];
                    this.m_name = att != null ? att.Value : string.Empty;
                    att = value.Attributes[ZalvaVo.Data.AiTree.AiSkin.XmlSrcAttributeName];
                    this.m_src = att != null ? att.Value : string.Empty;
                    // Assigning null clears the previous list before dropping it, so a list the
                    // caller got from Preferences is emptied too. The getter then creates a fresh
                    // list for the loop below.
                    this.Preferences = null;

                    if (value.HasChildNodes)
                    {
                        foreach (XmlNode node in value.ChildNodes)
                        {
                            if (node.Name == ZalvaVo.Data.AiTree.AiPreference.XmlTagPreference)
                            {
                                AiPreference pref = new AiPreference();
                                pref.Xml = node;
                                if (pref.Name != null && pref.Name.Length > 0)
                                {
                                    // SortedList.Add throws ArgumentException for a duplicate key.
                                    // Two Pref elements with the same name therefore abort the
                                    // read after the skin's name, src and earlier preferences have
                                    // already been replaced. Preferences with an empty or missing
                                    // name are skipped.
                                    Preferences.Add(pref.Name, pref);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collection indexée ordonnée et typée d'objets fils AiTreeItem
    /// </summary>
    public class AiTreeItemCollection : ZalvaVo.DoubleFace.Data.aiAbstractCollection, ZalvaVo.DoubleFace.Data.IXmlProvider
    {
        private string m_idtree;

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public AiTreeItemCollection()
        {
        }

        /// <summary>
        /// Accesseur en lecture et écriture de l'identifiant du composant AiTreeItemCollection
        /// </summary>
        public string TreeId
        {
            get
            {
                return this.m_idtree;
            }
            set
            {
                // TreeId is part of neither XML form.
                this.m_idtree = value;
            }
        }

        /// <summary>
        /// Ajoute un composant AiTreeItem à la collection et retourne l'objet ajouté
        /// </summary>
        public ZalvaVo.Data.AiTree.AiTreeItem Add()
        {
            ZalvaVo.Data.AiTree.AiTreeItem itm = new AiTreeItem();
            this.Add(itm);
            return itm;
        }

        /// <summary>
        /// Ajoute le composant AiTreeItem passé en paramètre à la collection
        /// </summary>
        public void Add(ZalvaVo.Data.AiTree.AiTreeItem itm)
        {
            base.Add(itm);
        }


        /// <summary>
        /// Accesseur en lecture seule permettant d'accéder au AiTreeItem d'index i
        /// </summary>
        public ZalvaVo.Data.AiTree.AiTreeItem this[int i]
        {
            get
            {
                return (ZalvaVo.Data.AiTree.AiTreeItem)base[i];
            }
        }


        /// <summary>
        /// Supprime l'item d'index passé en paramètre dans la collection
        /// </summary>
        /// <paramref name="index" type="int">Index de l'item à supprimer</paramref>
        public void Remove(int index)
        {
            // An index out of range is silently ignored. Insert has no such check and leaves range
            // handling to the base collection.
            if (index >= 0 && index < Count)
            {
                base.RemoveAt(index);
            }
        }


        /// <summary>
        /// Insère un nouveau composant AiTreeItem à l'index spécifié de la collection et renvoie le composant inséré
        /// </summary>
        public ZalvaVo.Data.AiTree.AiTreeItem Insert(int index)
        {
            ZalvaVo.Data.AiTree.AiTreeItem itm = new AiTreeItem();
            this.Insert(index, itm);
            return itm;
        }


        /// <summary>
        /// Insère le composant AiTreeItem passé en paramètre dans la collection à l'index spécifié
        /// </summary>
        public void Insert(int index, ZalvaVo.Data.AiTree.AiTreeItem itm)
        {
            base.Insert(index, itm);
        }


        /// <summary>
        /// Retourne la chaîne XML du composant AiTreeItemCollection
        /// </summary>
        protected virtual string GetXML()
        {
            // There is no wrapper element: the items' markup is simply concatenated, and an empty
            // collection gives an empty string.
            string xml = string.Empty;
            if (this.Count > 0)
            {
                foreach (ZalvaVo.Data.AiTree.AiTreeItem itm in this)
                {
                    xml += itm.XmlString;
                }
            }
            return xml;
        }

        /// <summary>
        /// Méthode mettant à jour le composant AiTreeItemCollection en fonction du noeud XML passé en paramètre (node) 
        /// </summary>
        /// <returns>true si le composant AiTreeItemCollection est mis à jour à partir du noeud node, false sinon.</returns>
        protected virtual bool ReadNode(System.Xml.XmlNode node)
        {
            bool bSuccessful = false;
            // A Data element, in any case, is treated as a container, and reading starts at its
            // first child. Any other node is taken as the first of a run of siblings, which is how
            // AiTreeItem passes its FirstChild.
            if (string.Compare(node.Name, "Data", true) == 0)
            {
                node = node.FirstChild;
            }
            while (node != null)
            {
                // Matching here ignores case, but AiTreeItem.ReadNode only reads an element named
                // exactly AiTreeNode. An element such as aitreenode is still added as an item, but
                // none of its attributes are read.
                if (string.Compare(node.Name, ZalvaVo.Data.AiTree.AiTreeItem.XmlTagName, true) == 0)
                {
                    ZalvaVo.Data.AiTree.AiTreeItem itm = this.Add();
                    itm.Xml = node;
                    itm = null;
                    bSuccessful = true;
                }
                node = node.NextSibling;
            }
            // Returns true as soon as one item was read. A container with no AiTreeNode child
            // gives false. Items already in the collection are kept, and the new ones are appended
            // after them.
            return bSuccessful;
        }


        /// <summary>
        /// Génère le sous arbre DOM à partir du composant AiTreeItemCollection
        /// </summary>
        protected virtual System.Xml.XmlNode GetNode()
        {
            // Each item's node belongs to its own document, so it is imported before being
            // appended. The root is named AiTreeNode because AiTreeItem uses it as its own
            // element.
            System.Xml.XmlDocument XmlDoc = new System.Xml.XmlDocument();
            System.Xml.XmlNode root = XmlDoc.CreateElement(ZalvaVo.Data.AiTree.AiTreeItem.XmlTagName);
            foreach (AiTreeItem item in this)
            {
                root.AppendChild(XmlDoc.ImportNode(item.Xml, true));
            }
            XmlDoc = null;
            return root;
        }

        #region IXmlProvider Membres

        System.Xml.XmlNode ZalvaVo.DoubleFace.Data.IXmlProvider.Xml
        {
            get
            {
                return GetNode();
            }
            set
            {
                ReadNode(value);
            }
        }

        string ZalvaVo.DoubleFace.Data.IXmlProvider.XmlString
        {
            get
            {
                return GetXML();
            }
        }

        #endregion
    }

    /// <summary>
    /// Composant de donnée pour contrôle AiTree.
    /// </summary>
    public class AiTreeData : AiTreeItemCollection, ZalvaVo.DoubleFace.Data.IDataProvider, ZalvaVo.DoubleFace.Data.IXmlProvider
    {
        /// <summary>
        /// Balise XML utilisée pour les sérialisations des objets AiTreeData
        /// </summary>
        public const string XmlDataTagName = "Data";

        /// <summary>
        /// Nom de l'attribut XML utilisé pour la sérialisation des objets AiTreeData dans la balise 'Data'
        /// </summary>
        private const string XmlSelectedNodesIdAttributesName = "selectedNodesId";

        /// <summary>
        /// Nom de l'attribut XML utilisé pour la sérialisation des objets AiTreeData dans la balise 'Data'
        /// </summary>
        private const string XmlSelectedNodesDataAttributesName = "selectedNodesData";

        /// <summary>
        /// Nom de l'attribut XML utilisé pour la sérialisation des objets AiTreeData dans la balise 'Data'
        /// </summary>
        private const string XmlOpenNodesAttributesName = "openNodes";

        /// <summary>
        /// Nom de l'attribut XML utilisé pour la sérialisation des objets AiTreeData dans la balise 'Data'
        /// </summary>
        private const string XmlOpenDepthsAttributesName = "openDepths";

        private string m_aiid = null;
        private AiSkin m_skin = null;                              // Composant de définition du skin
        private System.Collections.Specialized.StringCollection m_selectedNodesId;    // Liste des Id des noeuds à sélectionner pendant le dessin
        private System.Collections.Specialized.StringCollection m_selectedNodesData;  // Liste des Data des noeuds à sélectionner pendant le dessin
        private System.Collections.Specialized.StringCollection m_openNodes;          // Liste des noeuds 'Open' pendant le dessin
        private System.Collections.Specialized.StringCollection m_openDepths;         // Liste des profondeurs à 'Open' pendant le dessin


        /// <summary>
        /// Libère tous les objets AiTreeItem appartenant à la collection 
        /// </summary>
        public override void Clear()
        {
            // Skin and the four lists are set to null rather than emptied, so lists the caller
            // obtained earlier keep their contents. The getters create fresh empty lists on the
            // next read. m_aiid is kept.
            m_skin = null;
            m_selectedNodesId = m_selectedNodesData = m_openNodes = m_openDepths = null;
            base.Clear();
        }


        /// <summary>
        /// Accesseur en lecture et écriture du AiSkin associé à l'objet AiTreeData
        /// </summary>
        public ZalvaVo.Data.AiTree.AiSkin Skin
        {
            get
            {
                return m_skin;
            }
            set
            {
                m_skin = value;
            }
        }


        /// <summary>
        /// Accesseur en lecture et écriture de la liste des identifiants des noeuds à activer pendant le rendu graphique
        /// </summary>
        public System.Collections.Specialized.StringCollection SelectedNodesId
        {
            get
            {
                // Created on first read, so the getter never returns null. GetXML and GetNode read
                // all four lists and so create them.
                if (m_selectedNodesId == null)
                {
                    m_selectedNodesId = new System.Collections.Specialized.StringCollection();
                }
                return m_selectedNodesId;
            }
            set
            {
                m_selectedNodesId = value;
            }
        }


        /// <summary>
        /// Accesseur en lecture et écriture de la liste des descriptions des noeuds à activer pendant le rendu graphique
        /// </summary>
        public System.Collections.Specialized.StringCollection SelectedNodesData
        {
            get
            {
                if (m_selectedNodesData == null)
                {
                    m_selectedNodesData = new System.Collections.Specialized.StringCollection();
                }
                return m_selectedNodesData;
            }
            set
            {
                m_selectedNodesData = value;
            }
        }


        /// <summary>
        /// Accesseur en lecture et écriture de la liste des clés des noeuds ouverts pendant le rendu graphique
        /// </summary>
        public System.Collections.Specialized.StringCollection OpenNodes
        {
            get
            {
                if (m_openNodes == null)
                {
                    m_openNodes = new System.Collections.Specialized.StringCollection();
                }
                return m_openNodes;
            }
            set
            {
                m_openNodes = value;
            }
        }


        /// <summary>
        /// Accesseur en lecture et écriture de la liste des profondeurs ouvertes pendant le rendu graphique
        /// </summary>
        public System.Collections.Specialized.StringCollection OpenDepths
        {
            get
            {
                if (m_openDepths == null)
                {
                    m_openDepths = new System.Collections.Specialized.StringCollection();
                }
                return m_openDepths;
            }
            set
            {
                m_openDepths = value;
            }
        }

        /// <summary>
        /// Méthode mettant à jour le composant AiTreeData en fonction de la chaîne XML passée en paramètre (XmlStream) 
        /// </summary>
        public bool Read(string XmlStream)
        {
            TraceLog("Read Called");
            bool bSuccessful = false;
            // Clear runs first, so the previous content is gone even when the input is null,
            // empty, unparsable or lacks /Zalvavo/aiObject. DataId is not reset by Clear.
            Clear();
            if (XmlStream != null && XmlStream.Length > 0)
            {
                System.Xml.XmlDocument XmlDoc = new System.Xml.XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the input.
                XmlDoc.XmlResolver = null;
                try
                {
                    XmlDoc.LoadXml(XmlStream);
                    // The path is case-sensitive. A document without /Zalvavo/aiObject yields a
                    // null node, which ReadNode turns into false.
                    bSuccessful = ReadNode(XmlDoc.SelectSingleNode("/Zalvavo/aiObject"));
                }
                catch (System.ApplicationException)
                {
                    // The exception is rethrown unchanged, and others such as XmlException are not
                    // caught. Every parse failure therefore reaches the caller with the object
                    // already cleared.
                    throw;
                }
            }
            return bSuccessful;
        }


        /// <summary>
        /// Trace un message de log pour le composant AiTreeData
        /// </summary>
        private void TraceLog(string msg)
        {
            // Each message carries the local time and the runtime type, so subclasses log under
            // their own name.
            aisTrace.Log(aieTraceLevel.Report, aieTraceSource.Control, string.Concat(System.DateTime.Now, " - ", this.GetType().ToString(), " : ", msg));
        }

        /// <summary>
        /// Méthode permettant de convertir un StringCollection en une chaîne en format CSV
        /// </summary>
        private string FromStringCollection(StringCollection col)
        {
            return FromStringCollection(col, ";");
        }



        /// <summary>
        /// Empty entries are dropped and the rest are joined with sep, so ["a", "", "b"] gives
        /// "a;b". An entry that itself contains the separator reads back as several entries: "x;y"
        /// returns as "x" and "y".
        /// </summary>
        private string FromStringCollection(StringCollection col, string sep)
        {
            string strResult = string.Empty;

            if (sep == null)
                sep = ";";

            foreach (string strTemp in col)
            {
                if (strTemp.Length > 0)
                {
                    strResult += strResult.Length > 0 ? sep : "";
                    strResult += strTemp;
                }
            }
            return strResult;
        }

        /// <summary>
        /// Méthode permettant de convertir une string en CSV en StringCollection. Le caractère utilisé pour la coupure est ';'
        /// </summary>
        private StringCollection ToStringCollection(string val)
        {
            return ToStringCollection(val, ';');
        }


        private StringCollection ToStringCollection(string val, char sep)
        {
            StringCollection strCol = new StringCollection();
            if (val != null)
            {
                // Split keeps empty pieces, and the check below discards them, so ";a;;b;" gives
                // ["a", "b"]. A null input gives an empty collection, never null.
                string[] strDatas = val.Split(sep);
                foreach (string strData in strDatas)
                {
                    if (strData != null && strData.Length > 0)
                    {
                        strCol.Add(strData);
                    }
                }
            }
            return strCol;
        }



        /// <summary>
        /// Retourne la chaîne XML du composant AiTreeData
        /// </summary>
        protected override string GetXML()
        {
            TraceLog("GetXML Called");
            System.Text.StringBuilder str = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><Zalvavo>");
            str.AppendFormat("<aiObject classname=\"{0}, {1}\">", this.GetType().FullName, this.GetType().Assembly.GetName().FullName);

            if (m_skin != null)
                str.Append(m_skin.XmlString);

            // The four lists are always written, as empty strings when they hold nothing, and
            // reading them through the getters creates them if null. Every value, including the
            // item markup appended after, is passed as a format argument, so braces in the data
            // cannot break the format string.
            str.AppendFormat("<{0} {1}=\"{2}\" {3}=\"{4}\" {5}=\"{6}\" {7}=\"{8}\">"
                , ZalvaVo.Data.AiTree.AiTreeData.XmlDataTagName
                , ZalvaVo.Data.AiTree.AiTreeData.XmlSelectedNodesDataAttributesName, aisTextConv.XMLEncode(this.FromStringCollection(this.SelectedNodesData))
                , ZalvaVo.Data.AiTree.AiTreeData.XmlSelectedNodesIdAttributesName, aisTextConv.XMLEncode(this.FromStringCollection(this.SelectedNodesId))
                , ZalvaVo.Data.AiTree.AiTreeData.XmlOpenNodesAttributesName, aisTextConv.XMLEncode(this.FromStringCollection(this.OpenNodes))
                , ZalvaVo.Data.AiTree.AiTreeData.XmlOpenDepthsAttributesName, aisTextConv.XMLEncode(this.FromStringCollection(this.OpenDepths))
                );

            // Ajoute le code XML du composant AiTreeItemCollection
            str.AppendFormat("{1}</{0}>", ZalvaVo.Data.AiTree.AiTreeData.XmlDataTagName, base.GetXML());
            str.Append("</aiObject></Zalvavo>");
            return str.ToString();
        }

        /// <summary>
        /// Méthode mettant à jour le composant AiTreeData en fonction du noeud XML passé en paramètre (node) 
        /// </summary>
        protected override bool ReadNode(System.Xml.XmlNode node)
        {
            bool bSuccessful = false;
            // Only direct children of aiObject are examined, matched by exact, case-sensitive
            // name. With several Data elements, each one appends its items and overwrites the
            // lists it carries, and the returned flag reflects only the last Data.
            for (System.Xml.XmlNode subNode = node != null ? node.FirstChild : null; subNode != null; subNode = subNode.NextSibling)
            {
                switch (subNode.Name)
                {
                    case ZalvaVo.Data.AiTree.AiTreeData.XmlDataTagName:
                        // A list attribute that is absent leaves its list as it was. After the
                        // Clear in Read, that means empty.
                        foreach (XmlAttribute att in subNode.Attributes)
                        {
                            switch (att.Name)
                            {
                                case ZalvaVo.Data.AiTree.AiTreeData.XmlSelectedNodesDataAttributesName:
                                    this.SelectedNodesData = this.ToStringCollection(att.Value);
                                    break;
                                case ZalvaVo.Data.AiTree.AiTreeData.XmlSelectedNodesIdAttributesName:
                                    this.SelectedNodesId = this.ToStringCollection(att.Value);
                                    break;
                                case ZalvaVo.Data.AiTree.AiTreeData.XmlOpenDepthsAttributesName:
                                    this.OpenDepths = this.ToStringCollection(att.Value);
                                    break;
                                case ZalvaVo.Data.AiTree.AiTreeData.XmlOpenNodesAttributesName:
                                    this.OpenNodes = this.ToStringCollection(att.Value);
                                    break;
                            }
                        }
                        // base.ReadNode is called non-virtually. Given the Data element, it starts
                        // from that element's first child.
                        bSuccessful = base.ReadNode(subNode);
                        break;
                    case ZalvaVo.Data.AiTree.AiSkin.XmlTagSkin:
                        // An existing Skin object is reused and overwritten in place, so a caller
                        // holding it sees the new values.
                        if (this.Skin == null)
                        {
                            this.Skin = new AiSkin();
                        }
                        this.Skin.Xml = subNode;
                        break;
                    default:
                        break;
                }
            }
            return bSuccessful;
        }


        /// <summary>
        /// Méthode permettant de sérialiser le composant AiTreeData en fonction du modèle d'objet
        /// </summary>
        protected override System.Xml.XmlNode GetNode()
        {
            System.Xml.XmlDocument XmlDoc = new System.Xml.XmlDocument();
            // Création d'un noeud du type aiObject
            System.Xml.XmlNode root = XmlDoc.CreateElement("aiObject");
            // Ajout de l'attribut classname contenant le nom complet de la classe
            System.Xml.XmlAttribute att = XmlDoc.CreateAttribute("classname");
            // Only FullName is written here, while GetXML adds a comma and the assembly full name.
            att.Value = GetType().FullName;
            root.Attributes.Append(att);

            if (m_skin != null)
            {
                root.AppendChild(XmlDoc.ImportNode(m_skin.Xml, true));
            }

            // Data and its four list attributes are written only when there is at least one item.
            // With no items this method does not serialize the selection and open lists, whereas
            // GetXML always writes them.
            if (this.Count > 0)
            {
                System.Xml.XmlNode child = XmlDoc.CreateElement(ZalvaVo.Data.AiTree.AiTreeData.XmlDataTagName);
                // Only the inner markup of the collection's AiTreeNode wrapper is copied, so the
                // items become direct children of Data. That is the shape ReadNode expects when it
                // descends from Data to its first child.
                child.InnerXml = base.GetNode().InnerXml;
                // Ajout des attributs SelectedNodesData, SelectedNodesId, openedNode et openedDepth
                att = XmlDoc.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeData.XmlSelectedNodesDataAttributesName);
                att.Value = this.FromStringCollection(this.SelectedNodesData);
                child.Attributes.Append(att);
                att = XmlDoc.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeData.XmlSelectedNodesIdAttributesName);
                att.Value = this.FromStringCollection(this.SelectedNodesId);
                child.Attributes.Append(att);
                att = XmlDoc.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeData.XmlOpenDepthsAttributesName);
                att.Value = this.FromStringCollection(this.OpenDepths);
                child.Attributes.Append(att);
                att = XmlDoc.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeData.XmlOpenNodesAttributesName);
                att.Value = this.FromStringCollection(this.OpenNodes);
                child.Attributes.Append(att);
                root.AppendChild(child);
                child = null;
            }
            att = null;
            XmlDoc = null;
            return root;
        }

        #region IDataProvider Membres

        string ZalvaVo.DoubleFace.Data.IDataProvider.XmlString
        {
            get
            {
                return GetXML();
            }
            set
            {
                // The success flag from Read is discarded. A failed read still leaves the object
                // cleared.
                Read(value);
            }
        }

        string IDataProvider.DataId
        {
            get
            {
                return m_aiid;
            }
            set
            {
                m_aiid = value;
            }
        }

        #endregion
    }



    /// <summary>
    /// Composant élémentaire d'affichage AiTree / d'entrée AiSelect
    /// </summary>
    [DefaultPropertyAttribute("Text")]
    public class AiTreeItem : ZalvaVo.ICollectionItem, ZalvaVo.DoubleFace.Data.IXmlProvider
    {
        /// <summary>
        /// Balise XML constitutive des AiTreeItem
        /// </summary>
        public const string XmlTagName = "AiTreeNode";

        /// <summary>
        /// Nom de l'attribut XML du composant AiTreeItem : Text
        /// </summary>
        private const string XmlTextAttributeName = "Text";

        /// <summary>
        /// Nom de l'attribut XML du composant AiTreeItem : Icon
        /// </summary>
        private const string XmlIconAttributeName = "Icon";

        /// <summary>
        /// Nom de l'attribut XML du composant AiTreeItem : OpenedIcon
        /// </summary>
        private const string XmlOpenedIconAttributeName = "OpenedIcon";

        /// <summary>
        /// Nom de l'attribut XML du composant AiTreeItem : Url
        /// </summary>
        private const string XmlUrlAttributeName = "Url";

        /// <summary>
        /// Nom de l'attribut XML du composant AiTreeItem : Target
        /// </summary>
        private const string XmlTargetAttributeName = "Target";

        /// <summary>
        /// Nom de l'attribut XML du composant AiTreeItem :Method
        /// </summary>
        private const string XmlMethodAttributeName = "Method";

        /// <summary>
        /// Nom de l'attribut XML du composant AiTreeItem : ID
        /// </summary>
        private const string XmlIdAttributeName = "id";

        /// <summary>
        /// Nom de l'attribut XML du composant AiTreeItem : Data
        /// </summary>
        private const string XmlDataAttributeName = "Data";

        private string m_key;										// Clé unique de l'item
        private string m_text;                                      // Titre de l'item
        private string m_data;                                      // Donnée associée
        private string m_icon;                                      // Image associée (GIF/JPEG/PNG)
        private string m_openedIcon;                                // Image associée (GIF/JPEG/PNG) lorsque l'item est ouvert
        private string m_url;                                       // URL du lien hypertext
        private string m_target;                                    // Cible du lien hypertext
        private string m_meth;                                      // Méthode du lien hypertext
        private string m_id;                                        // ID du lien hypertext
        private System.Collections.Specialized.NameValueCollection m_fields;	// Champs supplémentaires : Paire clé /valeur
        private bool m_isModified = false;							// Vrai si l'item a été modifié, faux sinon. (changement d'état)
        private AiTreeItemCollection m_childs;					// Noeuds enfants de cet item

        /// <summary>
        /// Constructeur implicite
        /// </summary>
        public AiTreeItem() : this("Default Item", string.Empty, string.Empty, string.Empty, string.Empty, "_blank", "POST")
        {
        }

        /// <summary>
        /// Constructeur explicite
        /// </summary>
        public AiTreeItem(string text, string data, string icon, string openedIcon, string url, string target, string method)
        {
            // Null arguments become empty strings. The parameterless constructor gives Text
            // "Default Item", Target "_blank" and Method "POST", which are also the values
            // ReadNode keeps when those attributes are absent.
            m_text = text == null ? string.Empty : text;
            m_data = data == null ? string.Empty : data;
            m_url = url == null ? string.Empty : url;
            m_icon = icon == null ? string.Empty : icon;
            m_openedIcon = openedIcon == null ? string.Empty : openedIcon;
            m_target = target == null ? string.Empty : target;
            m_meth = method == null ? string.Empty : method;
            m_id = string.Empty;
            m_isModified = false;
            m_childs = null;
        }


        #region Propriétés

        /// <summary>
        /// Accesseur en lecture et écriture du composant AiTreeItem : Titre de l'item
        /// </summary>
        [DefaultValue("Default Item")]
        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                // Each assignment overwrites the flag. Setting an unchanged value sets it back to
                // false, even after an earlier change.
                m_isModified = m_text != value;
                m_text = value;
            }
        }

        /// <summary>
        /// Accesseur en lecture et écriture du composant AiTreeItem : Donnée associée à l'item
        /// </summary>
        public string Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_isModified = m_data != value;
                m_data = value;
            }
        }

        /// <summary>
        /// Accesseur en lecture et écriture du composant AiTreeItem : Icône associée à l'item
        /// </summary>
        public string Icon
        {
            get
            {
                return m_icon;
            }
            set
            {
                m_isModified = m_icon != value;
                m_icon = value;
            }
        }

        /// <summary>
        /// Accesseur en lecture et écriture du composant AiTreeItem : Icône associée à l'item lorsqu'il est ouvert
        /// </summary>
        public string OpenedIcon
        {
            get
            {
                return m_openedIcon;
            }
            set
            {
                m_isModified = m_openedIcon != value;
                m_openedIcon = value;
            }
        }

        /// <summary>
        /// Accesseur en lecture et écriture du composant AiTreeItem : URL (hyperlien) associé(e) à l'item
        /// </summary>
        public string Url
        {
            get
            {
                return m_url;
            }
            set
            {
                m_isModified = m_url != value;
                m_url = value;
            }
        }

        /// <summary>
        /// Accesseur en lecture et écriture du composant AiTreeItem : Cible du lien hypertexte associé(e) à l'item
        /// </summary>
        public string Target
        {
            get
            {
                return m_target;
            }
            set
            {
                m_isModified = m_target != value;
                m_target = value;
            }
        }

        /// <summary>
        /// Accesseur en lecture et écriture du composant AiTreeItem : Méthode du lien hypertexte associé(e) à l'item
        /// </summary>
        public string Method
        {
            get
            {
                return m_meth;
            }
            set
            {
                m_isModified = m_meth != value;
                m_meth = value;
            }
        }

        /// <summary>
        /// Accesseur en lecture et écriture du composant AiTreeItem : Identifiant du lien hypertexte associé(e) à l'item
        /// </summary>
        public string Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_isModified = m_id != value;
                m_id = value;
            }
        }

        /// <summary>
        /// Accesseur en lecture et écriture du composant AiTreeItem : Champs supplémentaires
        /// </summary>
        private System.Collections.Specialized.NameValueCollection Fields
        {
            get
            {
                if (m_fields == null)
                {
                    m_fields = new System.Collections.Specialized.NameValueCollection();
                }
                return m_fields;
            }
            set
            {
                // Any other collection instance marks the item modified, even one with identical
                // contents.
                m_isModified = !ReferenceEquals(m_fields, value);
                m_fields = value;
            }
        }

        /// <summary>
        /// Méthode permettant de définir les attributs personnels de l'item
        /// </summary>
        public void SetFields(string name, string value)
        {
            // The indexer returns null both for a missing name and for a name stored with a null
            // value. NameValueCollection compares names without case by default, so "Color" and
            // "color" are the same field.
            string val = Fields[name];
            m_isModified = (val != value);
            if (val == null)
            {
                Fields.Add(name, value);
            }
            else
            {
                Fields.Set(name, value);
            }
        }

        /// <summary>
        /// Méthode permettant d'accéder à un attribut personnel de l'item
        /// </summary>
        public string GetFields(string name)
        {
            return Fields[name];
        }

        #endregion


        /// <summary>
        /// Accesseur en lecture seule de la collection des items descendants
        /// </summary>
        public ZalvaVo.Data.AiTree.AiTreeItemCollection ChildItems
        {
            get
            {
                // Created on first access, so ChildItems never returns null.
                if (m_childs == null)
                {
                    m_childs = new AiTreeItemCollection();
                }
                return m_childs;
            }
        }

        /// <summary>
        /// Permet de lire si des items fils sont attachés à l'item actuel
        /// </summary>
        public bool HasChilds
        {
            get
            {
                // Does not create the child collection.
                return (m_childs != null && m_childs.Count > 0);
            }
        }

        #region Serialisation et deserialisation Xml
        /// <summary>
        /// Méthode permettant de mettre à jour le composant AiTreeItem en fonction du document passé en paramètre (node) 
        /// </summary>
        private bool ReadNode(System.Xml.XmlNode node)
        {
            bool bSuccessful = false;

            // The tag must match exactly, with case. Any other node, or null, leaves the item
            // unchanged.
            if (node != null && node.Name == ZalvaVo.Data.AiTree.AiTreeItem.XmlTagName)
            {
                foreach (XmlAttribute att in node.Attributes)
                {
                    // The literal value "undefined" is stored as empty. The attribute in the
                    // source node is rewritten too, so the caller's document changes.
                    if (att.Value == "undefined")
                        att.Value = "";
                    // Known attributes are assigned to the fields directly, bypassing the property
                    // setters, so they leave m_isModified untouched. Only the default branch goes
                    // through SetFields and updates it. An attribute absent from the node keeps
                    // the current value, so a new item keeps "Default Item", "_blank" and "POST".
                    switch (att.Name)
                    {
                        case ZalvaVo.Data.AiTree.AiTreeItem.XmlTextAttributeName:
                            m_text = att.Value;
                            break;

                        case ZalvaVo.Data.AiTree.AiTreeItem.XmlIconAttributeName:
                            m_icon = att.Value;
                            break;

                        case ZalvaVo.Data.AiTree.AiTreeItem.XmlOpenedIconAttributeName:
                            m_openedIcon = att.Value;
                            break;

                        case ZalvaVo.Data.AiTree.AiTreeItem.XmlUrlAttributeName:
                            m_url = att.Value;
                            break;

                        case ZalvaVo.Data.AiTree.AiTreeItem.XmlTargetAttributeName:
                            m_target = att.Value;
                            break;

                        case ZalvaVo.Data.AiTree.AiTreeItem.XmlMethodAttributeName:
                            m_meth = att.Value;
                            break;

                        case ZalvaVo.Data.AiTree.AiTreeItem.XmlIdAttributeName:
                            m_id = att.Value;
                            break;

                        case ZalvaVo.Data.AiTree.AiTreeItem.XmlDataAttributeName:
                            m_data = att.Value;
                            break;

                        // Any other non-empty attribute is kept as a custom field and written back
                        // by GetXML and XmlString, so unknown attributes survive a round trip.
                        // Empty ones are dropped.
                        default:
                            if(att.Value != null && att.Value.Length >0)
                                SetFields(att.Name, att.Value);
                            break;
                    }
                }
                // Children are read by handing the first child node to the collection. It walks
                // that node and its siblings and keeps only AiTreeNode elements, skipping text,
                // whitespace and other elements. Items are appended to any children already
                // present.
                if (node.HasChildNodes)
                {
                    ((ZalvaVo.DoubleFace.Data.IXmlProvider)ChildItems).Xml = node.FirstChild;
                }
            }
            return bSuccessful;
        }

        /// <summary>
        /// Méthode permettant de sérialiser le composant AiTreeItem dans un document Xml
        /// </summary>
        private System.Xml.XmlNode GetXML()
        {
            // The item's own element is the one ChildItems builds. The collection names its root
            // AiTreeNode and imports every child item into it, so the attributes below are added
            // onto that root. Reading ChildItems here creates an empty child collection when none
            // existed. HasChilds stays false because Count is 0.
            System.Xml.XmlNode itemNode = ((ZalvaVo.DoubleFace.Data.IXmlProvider)this.ChildItems).Xml;
            // The collection's document is still reachable through OwnerDocument after the
            // collection drops its reference. Attributes must be created from that document to be
            // appended to itemNode.
            System.Xml.XmlDocument xmlD = itemNode.OwnerDocument;

            System.Xml.XmlAttribute attribute = xmlD.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeItem.XmlTextAttributeName);
            attribute.Value = m_text;
            itemNode.Attributes.Append(attribute);
            if (m_icon != null && m_icon.Length > 0)
            {
                attribute = xmlD.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeItem.XmlIconAttributeName);
                attribute.Value = m_icon;
                itemNode.Attributes.Append(attribute);
            }
            if (m_openedIcon != null && m_openedIcon.Length > 0)
            {
                attribute = xmlD.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeItem.XmlOpenedIconAttributeName);
                attribute.Value = m_openedIcon;
                itemNode.Attributes.Append(attribute);
            }
            if (m_url != null && m_url.Length > 0)
            {
                attribute = xmlD.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeItem.XmlUrlAttributeName);
                attribute.Value = m_url;
                itemNode.Attributes.Append(attribute);
            }
            if (m_target != null && m_target.Length > 0)
            {
                attribute = xmlD.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeItem.XmlTargetAttributeName);
                attribute.Value = m_target;
                itemNode.Attributes.Append(attribute);
            }
            if (m_meth != null && m_meth.Length > 0)
            {
                attribute = xmlD.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeItem.XmlMethodAttributeName);
                attribute.Value = m_meth;
                itemNode.Attributes.Append(attribute);
            }
            if (m_id != null && m_id.Length > 0)
            {
                attribute = xmlD.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeItem.XmlIdAttributeName);
                attribute.Value = m_id;
                itemNode.Attributes.Append(attribute);
            }
            if (m_data != null && m_data.Length > 0)
            {
                attribute = xmlD.CreateAttribute(ZalvaVo.Data.AiTree.AiTreeItem.XmlDataAttributeName);
                attribute.Value = m_data;
                itemNode.Attributes.Append(attribute);
            }

            string strVal = null;

            // Field names become attribute names unchanged, so each must be a valid XML name or
            // CreateAttribute throws. Reading Fields here creates the collection if needed.
            foreach (string key in Fields.AllKeys)
            {
                strVal = Fields[key];
                if (strVal != null && strVal.Length > 0)
                {
                    attribute = xmlD.CreateAttribute(key);
                    attribute.Value = strVal;
                    itemNode.Attributes.Append(attribute);
                }
            }

            attribute = null;
            xmlD = null;
            return itemNode;
        }


        /// <summary>
        /// Accesseur en lecture seule du composant AiTreeItem au format chaîne XML
        /// </summary>
        public string XmlString
        {
            get
            {
                // Text is always written, even when empty. The other built-in attributes are
                // omitted when empty, so on reading they keep the constructor defaults: an item
                // with Target "" comes back with Target "_blank".
                System.Text.StringBuilder str = new StringBuilder(string.Concat("<AiTreeNode Text=\"", aisTextConv.XMLEncode(m_text), "\""));
                if (m_icon != null && m_icon.Length > 0)
                {
                    str.AppendFormat(" {0}=\"{1}\"", XmlIconAttributeName, aisTextConv.XMLEncode(m_icon));
                }
                if (m_openedIcon != null && m_openedIcon.Length > 0)
                {
                    str.AppendFormat(" {0}=\"{1}\"", XmlOpenedIconAttributeName, aisTextConv.XMLEncode(m_openedIcon));
                }
                if (m_url != null && m_url.Length > 0)
                {
                    str.AppendFormat(" {0}=\"{1}\"", XmlUrlAttributeName, aisTextConv.XMLEncode(m_url));
                }
                if (m_target != null && m_target.Length > 0)
                {
                    str.AppendFormat(" {0}=\"{1}\"", XmlTargetAttributeName, aisTextConv.XMLEncode(m_target));
                }
                if (m_meth != null && m_meth.Length > 0)
                {
                    str.AppendFormat(" {0}=\"{1}\"", XmlMethodAttributeName, aisTextConv.XMLEncode(m_meth));
                }
                if (m_id != null && m_id.Length > 0)
                {
                    str.AppendFormat(" {0}=\"{1}\"", XmlIdAttributeName, aisTextConv.XMLEncode(m_id));
                }
                if (m_data != null && m_data.Length > 0)
                {
                    str.AppendFormat(" {0}=\"{1}\"", XmlDataAttributeName, aisTextConv.XMLEncode(m_data));
                }

                string strVal = null;

                // Names are written as they are; only the values are encoded.
                foreach (string key in Fields.AllKeys)
                {
                    strVal = Fields[key];
                    if (strVal != null && strVal.Length > 0)
                    {
                        str.AppendFormat(" {0}=\"{1}\"", key, aisTextConv.XMLEncode(strVal));
                    }
                }
                // The element is self-closing when there are no children. m_childs is read
                // directly, so no collection is created here, unlike in GetXML.
                if (m_childs != null && m_childs.Count > 0)
                {
                    ZalvaVo.DoubleFace.Data.IXmlProvider childs = m_childs;
                    str.AppendFormat(">{0}</{1}>", childs.XmlString, XmlTagName);
                }
                else
                    str.Append("/>");
                return str.ToString();
            }
        }


        /// <summary>
        /// Accesseur en lecture et écriture du composant AiTreeItem au format XML
        /// </summary>
        public System.Xml.XmlNode Xml
        {
            get
            {
                return GetXML();
            }
            set
            {
                ReadNode(value);
            }
        }


        #endregion
        #region ICollectionItem Membres

        /// <summary>
        /// Accesseur en lecture et écriture de la clé du composant AiTreeItem
        /// </summary>
        public string Key
        {
            // Key is part of neither XML form, so it is lost on a round trip.
            get
            {
                return m_key;
            }
            set
            {
                m_key = value;
            }
        }

        #endregion
    }
}
