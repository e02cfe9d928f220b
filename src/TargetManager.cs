/*
 * Builds the target catalogue from an XML string resource, grouping TargetData objects in lists
 * keyed by their numeric TypeId. Load clears the dictionary and then reads each Target element:
 * TypeId, TypeName, Name and Image must be present, while FWNameRef, Alias, UploadWithEth and
 * UploadEthAddress are optional and fall back to defaults. An element that fails is logged and
 * skipped. A failure to read the document is logged and leaves the dictionary empty. FindTarget
 * then looks a target up by its type name or by any alias.
 */
using NgProg.Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace NgProg
{
    public class TargetData
    {
        protected int _targetType = -1;
        protected bool _uploadWithEth = false;
        protected string _typeName = "";
        protected string _name = "";
        protected string _fwNameRef = "";
        /// <summary>
        /// Defaults to FrameWcs.ADDR_FLASH, 0x200 (512), when no upload address is given.
        /// </summary>
        protected int _uploadEthAddress = FrameWcs.ADDR_FLASH;
        protected string _imageFile = "";
        protected List<String> _alias = new List<String>();

        public TargetData(int id, string typName, string name)
        {
            _targetType = id;
            _typeName = typName;
            _name = name;
            _fwNameRef = _typeName;

            // The type name is always the first alias, so the alias check in FindTarget also
            // matches it.
            _alias.Add(TypeName);
        }

        public int TargetType
        {
            get { return _targetType; }
        }

        public string TypeName
        {
            get { return _typeName; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Nome firmware reference
        /// </summary>
        public string FWNameRef
        {
            get { return _fwNameRef; }
            set { _fwNameRef = value; }
        }

        /// <summary>
        /// Indica se l'upload dei files viene effettuato con ethernet
        /// </summary>
        public bool UploadWithEth
        {
            get { return _uploadWithEth; }
            set { _uploadWithEth = value; }
        }

        /// <summary>
        /// Indica l'indirizzo a cui inizia il caricamento sulla ethernet
        /// </summary>
        public int UploadEthAddress
        {
            get { return _uploadEthAddress; }
            set { _uploadEthAddress = value; }
        }

        public string ImageFile
        {
            get { return _imageFile; }
            set { _imageFile = value; }
        }

        public List<String> Alias
        {
            get { return _alias; }
        }

        public Image Image { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// List of the targets that share one TypeId, kept in document order.
    /// </summary>
    public class TargetsData : System.Collections.Generic.List<TargetData>
    {
        public TargetsData()
        {
        }
    }

    public class TargetManager : System.Collections.Generic.Dictionary<int, TargetsData>
    {
        public TargetManager() : base()
        {
        }

        /// <summary>
        /// Returns the first target whose TypeName equals the argument or whose aliases contain it,
        /// using exact, case-sensitive string comparison and the dictionary's enumeration order. It
        /// returns null when nothing matches.
        /// </summary>
        public TargetData FindTarget(string typename)
        {
            foreach(var tData in Values)
            {
                foreach(var v in tData)
                {
                    if ( typename == v.TypeName)
                        return v;
                    if (v.Alias.Contains(typename))
                        return v;
                }
            }
            return null;
        }

        public void Load()
        {
            var doc = new System.Xml.XmlDocument();

            // Clearing first makes a repeated Load rebuild the catalogue instead of adding
            // duplicates.
            Clear();

            try
            {
                // A failure to fetch or parse the resource is caught by the outer handler and
                // logged, and no targets are loaded.
                var s = (String)TargetResources.ResourceManager.GetObject("NgProgTargets");
                doc.LoadXml(s);

                foreach (XmlNode tNode in doc.GetElementsByTagName("Target"))
                {
                    try
                    {
                        // The indexer gives null for a missing attribute, so reading .Value on a
                        // required one below throws, and the per-element catch skips that target.
                        var typeId = tNode.Attributes["TypeId"];
                        var typeName = tNode.Attributes["TypeName"];
                        var name = tNode.Attributes["Name"];
                        var image = tNode.Attributes["Image"];
                        var fwName = tNode.Attributes["FWNameRef"];
                        var alias = tNode.Attributes["Alias"];
                        var uploadWithEth = tNode.Attributes["UploadWithEth"];
                        var uploadEthAddress = tNode.Attributes["UploadEthAddress"];

                        // A TypeId that is not a decimal integer throws here and skips the
                        // element.
                        var id = Convert.ToInt32(typeId.Value);
                        var typName = typeName.Value;
                        var targ = name.Value;
                        var img = image.Value;

                        var tdata = new TargetData(id, typName, targ);

                        // A missing or empty FWNameRef keeps the default, which is the type name.
                        if ((fwName != null) && (!string.IsNullOrEmpty(fwName.Value)))
                            tdata.FWNameRef = fwName.Value;

                        if (uploadWithEth != null)
                        {
                            try
                            {
                                // A value such as "yes" fails to convert and gives false, the same
                                // as a missing attribute.
                                tdata.UploadWithEth = Convert.ToBoolean(uploadWithEth.Value);
                            }
                            catch
                            {
                                tdata.UploadWithEth = false;
                            }
                        }

                        if (uploadEthAddress != null)
                        {
                            try
                            {
                                // Read as hexadecimal: "200" gives 512 and "10000" gives 65536. A
                                // value that does not parse falls back to 0x200.
                                tdata.UploadEthAddress = Convert.ToInt32(uploadEthAddress.Value, 16); // parse as an HEX value
                                
                            }
                            catch
                            {
                                tdata.UploadEthAddress = FrameWcs.ADDR_FLASH;
                            }
                        }


                        if ((alias != null) && (!String.IsNullOrEmpty(alias.Value)))
                        {
                            // "A, B" adds the aliases "A" and "B". A trailing comma, as in "A,",
                            // also adds an empty alias.
                            var aliases = alias.Value.Split(',');
                            if (aliases.Length > 0)
                            {
                                foreach(var a in aliases)
                                {
                                    var aXml = a.Trim();
                                    tdata.Alias.Add(aXml);
                                }
                            }
                        }

                        try
                        {
                            // A missing image resource yields null, and the target is kept without
                            // an image. A non-image object makes the cast throw, which is logged
                            // while the target is still added.
                            tdata.Image = (Image)TargetResources.ResourceManager.GetObject(img);
                        }
                        catch (Exception x)
                        {
                            Settings.Instance.Log(x.Message, x);
                        }

                        // Targets with an equal TypeId are appended to the same list, so one id
                        // can map to several targets.
                        TargetsData targetList = null;
                        if (!this.ContainsKey(id))
                        {
                            targetList = new TargetsData();
                            this.Add(id, targetList);
                        }
                        else
                        {
                            targetList = this[id];
                        }

                        targetList.Add(tdata);

                    }
                    catch (Exception x)
                    {
                        Settings.Instance.Log(x.Message, x);
                    }
                }
            }
            catch (Exception x)
            {
                Settings.Instance.Log(x.Message, x);
            }
        }
    }
}
