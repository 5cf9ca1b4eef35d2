/*
 * Merges a source XML configuration file into a target file in place and strips blocked entries
 * from the result. MergeConfigFiles either copies the source when no target exists, or loads both
 * files through XmlManager, walks the source tree with MergeElement and saves the target. In both
 * cases ValidateFile then reloads the saved file and removes every element named in
 * invalidElements and every dependentAssembly whose assemblyIdentity names an entry of
 * invalidAssemblies. assemblyBinding sections are merged entry by entry through DependentAssembly
 * records rather than by recursion. ConfigFileHasInvalidEntries gives a quick text-only check over
 * the same two lists.
 */
using MwLoggingService;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace PluginInstaller.Helpers
{
    public class ConfigFileMerger
    {
        static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Assembly names matched exactly against the name attribute of assemblyIdentity and
        /// DependentAssembly records, and matched as plain substrings by
        /// ConfigFileHasInvalidEntries; matching entries are dropped from merges and removed by
        /// validation.
        /// </summary>
        static readonly string[] invalidAssemblies =
        {
            "Microsoft.Web.WebView2.Core",
            "RhinoCommon"
        };

        /// <summary>
        /// Element names removed at any depth by ValidateFileRecursive, compared exactly and
        /// case-sensitively; ConfigFileHasInvalidEntries looks for them as substrings of the raw
        /// text.
        /// </summary>
        static readonly string[] invalidElements =
        {
            "entityFramework",
            "system.data",
            "configSections"
        };

        /// <summary>
        /// Keeps a loaded XmlDocument together with its path so the merged result can be saved back
        /// to the same file; paths given to FindElement are relative to the document element and
        /// never include its name.
        /// </summary>
        private class XmlManager
        {
            private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            public const char PathSeparator = '/';

            public string FilePath;

            public XmlDocument Doc;

            public XmlElement Root;

            /// <summary>
            /// Throws FileNotFoundException before loading, so a missing file never yields a
            /// half-built manager; malformed XML makes Doc.Load throw instead.
            /// </summary>
            public XmlManager(string filePath)
            {
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException("XML file does not exist");
                }

                log.Trace($"Creating XML Manager object for: {filePath}");
                FilePath = filePath;
                Doc = new XmlDocument();
                Doc.Load(filePath);
                Root = Doc.DocumentElement;
            }

            /// <summary>
            /// Walks the slash-separated path one segment at a time, taking at each level the first
            /// child element whose name equals the segment exactly. For "runtime/assemblyBinding"
            /// it finds the first runtime child of the root, then the first assemblyBinding under
            /// it. A null or empty path returns the root, and any missing segment returns null.
            /// Only the first same-named sibling can ever be reached; MergeElement deals with
            /// duplicates itself.
            /// </summary>
            public XmlElement FindElement(string path)
            {
                log.Trace($"Finding Element at: {path}");
                if (string.IsNullOrEmpty(path))
                {
                    return Root;
                }
                var paths = path.Split(PathSeparator).ToList();
                XmlElement currentRoot = Root;
                while (paths.Count() > 0)
                {
                    bool foundNext = false;
                    // Only element children count; comments, text and whitespace nodes are
                    // skipped.
                    foreach (var child in currentRoot.ChildNodes)
                    {
                        if (child is XmlElement childElement && childElement.Name.Equals(paths[0], StringComparison.Ordinal))
                        {
                            paths.RemoveAt(0);
                            if (paths.Count() == 0)
                            {
                                return childElement;
                            }

                            currentRoot = childElement;
                            foundNext = true;
                            break;
                        }
                    }

                    // No child matched the current segment, so the path does not exist in this
                    // document.
                    if (!foundNext)
                    {
                        break;
                    }
                }
                return null;
            }

            /// <summary>
            /// Nodes from another XmlDocument can't be appended directly, so the source element is
            /// deep-copied, with its attributes and all descendants, into this document first.
            /// </summary>
            public XmlElement ImportXmlChildNode(XmlElement newChild)
            {
                return Doc.ImportNode(newChild, true) as XmlElement;
            }

            /// <summary>
            /// E.g. CombinePath("runtime", "assemblyBinding") gives "runtime/assemblyBinding".
            /// </summary>
            public static string CombinePath(params string[] obj)
            {
                return string.Join(PathSeparator.ToString(), obj);
            }
        }

        /// <summary>
        /// One dependentAssembly entry flattened into strings so that two entries can be compared
        /// field by field; Element keeps the original node for later removal or replacement.
        /// </summary>
        private class DependentAssembly
        {
            private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            public XmlElement Element;
            /// <summary>
            /// Fields start empty rather than null, so AreEqual can call Equals on them without a
            /// null check.
            /// </summary>
            public string Name = string.Empty;
            public string PublicKeyToken = string.Empty;
            public string Culture = string.Empty;
            public string OldVersion = string.Empty;
            public string NewVersion = string.Empty;

            public DependentAssembly(XmlElement ele)
            {
                log.Trace("Creating new Dependent Assembly");
                Element = ele;
                // Every child element is scanned, and each attribute is taken from the last child
                // that carries it; e.g. assemblyIdentity supplies name, publicKeyToken and
                // culture, and bindingRedirect supplies oldVersion and newVersion.
                foreach (XmlNode node in ele.ChildNodes)
                {
                    if (!(node is XmlElement element))
                    {
                        continue;
                    }

                    // Passing the current value as the default keeps a value found in an earlier
                    // child when this child lacks the attribute.
                    TryGetAttribute(element, "name", out Name, Name);
                    TryGetAttribute(element, "publicKeyToken", out PublicKeyToken, PublicKeyToken);
                    TryGetAttribute(element, "culture", out Culture, Culture);
                    TryGetAttribute(element, "oldVersion", out OldVersion, OldVersion);
                    TryGetAttribute(element, "newVersion", out NewVersion, NewVersion);
                }
            }
            /// <summary>
            /// Sets value to defaultValue first, so the out parameter is assigned even when the
            /// attribute is missing and false is returned.
            /// </summary>
            public static bool TryGetAttribute(XmlElement ele, string attr, out string value, string defaultValue)
            {
                log.Trace($"Trying to get Attribute from element: {attr}");
                value = defaultValue;
                if (!ele.HasAttribute(attr))
                {
                    return false;
                }

                value = ele.GetAttribute(attr);
                log.Trace($"Value found: {value}");
                return true;
            }

            public static bool AreEqual(DependentAssembly assy1, DependentAssembly assy2)
            {
                log.Trace($"Checking if assemblies are equal: {assy1.Name} =? {assy2.Name}");

                FieldInfo[] fields = assy1.GetType().GetFields();
                foreach (var field in fields)
                {
                    if (field.FieldType == typeof(string))
                    {
                        string val1 = (string)field.GetValue(assy1);
                        string val2 = (string)field.GetValue(assy2);

                        if (!val1.Equals(val2))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Throws FileNotFoundException when the source is missing. Otherwise the target file is
        /// overwritten: it is either created as a copy of the source or updated in place with the
        /// merge result, and it is validated afterwards.
        /// </summary>
        public static void MergeConfigFiles(string sourceFile, string targetFile)
        {
            log.Debug("Merging Config files: \r\n\t" + sourceFile + "\r\n\t" + targetFile);
            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException("Source File not found");
            }

            // With no target there is nothing to merge, so the source is copied as it is;
            // validation still runs, so blocked entries copied from the source are removed.
            if (!File.Exists(targetFile))
            {
                File.Copy(sourceFile, targetFile);
                ValidateFile(targetFile);
                return;
            }

            var source = new XmlManager(sourceFile);
            var target = new XmlManager(targetFile);
            // A null rootPath marks the top level: children of the source root map to paths
            // relative to the target root, and the two root elements are not compared by name.
            MergeElement(source.Root, null, target);
            // The save must come before ValidateFile, because validation reloads the file from
            // disk rather than using target.Doc.
            target.Doc.Save(target.FilePath);
            ValidateFile(targetFile);
        }

        /// <summary>
        /// A missing file counts as invalid and returns true. Otherwise this is a case-sensitive
        /// substring search of the raw text, so it also matches names inside comments, attribute
        /// values or longer names (e.g. "system.data" inside "system.data.sqlclient"), unlike the
        /// exact element checks in ValidateFile.
        /// </summary>
        public static bool ConfigFileHasInvalidEntries(string file)
        {
            if (!File.Exists(file))
            {
                return true;
            }

            var text = File.ReadAllText(file);

            foreach (var assembly in invalidAssemblies)
            {
                if (text.Contains(assembly))
                {
                    return true;
                }
            }

            foreach (var element in invalidElements)
            {
                if (text.Contains(element))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Merges the children of currentRoot into the target at rootPath. Target elements missing
        /// from the source are kept, and attributes of elements already in the target are left as
        /// they are. Missing elements are added with their whole subtree, existing ones are
        /// descended into, and assemblyBinding sections go to MergeAssemblyBinding.
        /// </summary>
        private static void MergeElement(XmlElement currentRoot, string rootPath, XmlManager target)
        {
            foreach (var child in currentRoot.ChildNodes)
            {
                if (child is XmlElement childElement)
                {
                    // E.g. an add child under appSettings gives the path "appSettings/add".
                    var path = rootPath == null ? childElement.Name : XmlManager.CombinePath(rootPath, childElement.Name);
                    var targetChildElement = target.FindElement(path);
                    // The attribute match runs only when the source has more than one sibling of
                    // this name; with a single one, the first same-named element in the target is
                    // taken as its counterpart whatever its attributes.
                    if (targetChildElement != null && currentRoot.ChildNodes.OfType<XmlElement>().Count(e => e.Name == childElement.Name) > 1)
                    {
                        // Sibling elements of the same name (such as several <add> entries) are told apart by their attributes
                        targetChildElement = targetChildElement.ParentNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == childElement.Name
                            && e.Attributes.Count == childElement.Attributes.Count && childElement.Attributes.Cast<XmlAttribute>().All(a => e.GetAttribute(a.Name) == a.Value));
                    }

                    // When no counterpart exists, a deep copy of the source element is appended
                    // under the target element at rootPath, which is the root when rootPath is
                    // null.
                    if (targetChildElement == null)
                    {
                        var targetParentElement = target.FindElement(rootPath);
                        targetParentElement.AppendChild(target.ImportXmlChildNode(childElement));
                    }
                    else
                    {
                        // The name comparison is case-sensitive, so "AssemblyBinding" would be
                        // merged by plain recursion instead.
                        if (childElement.Name.Equals("assemblyBinding"))
                        {
                            MergeAssemblyBinding(targetChildElement, childElement, target);
                            // continue skips the recursion, so binding entries are handled only by
                            // MergeAssemblyBinding.
                            continue;
                        }

                        MergeElement(childElement, path, target);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the target assemblyBinding in line with the source. Blocked assemblies are
        /// removed from the target, source entries whose names are not in the target are appended,
        /// and a target entry whose name matches but whose fields differ is replaced by a copy of
        /// the source entry. Target entries with names absent from the source are kept, and
        /// matching is by Name only, case-sensitive, first match.
        /// </summary>
        private static void MergeAssemblyBinding(XmlElement targetChildElement, XmlElement childElement, XmlManager target)
        {
            var currentDependencies = new System.Collections.Generic.List<DependentAssembly>();
            // Every child element is wrapped, whatever its name.
            foreach (XmlNode node in targetChildElement)
            {
                if (node is XmlElement dependentAssembly)
                {
                    currentDependencies.Add(new DependentAssembly(dependentAssembly));
                }
            }

            // Delete all essential dependencies that are bad.
            var badAssemblies = currentDependencies.Where(a => invalidAssemblies.Contains(a.Name)).ToArray();
            // ToArray above took a snapshot, so removing items from currentDependencies inside
            // this loop doesn't change the sequence being enumerated.
            foreach (var dependentAssembly in badAssemblies)
            {
                targetChildElement.RemoveChild(dependentAssembly.Element);
                currentDependencies.Remove(dependentAssembly); // Not needed, but doesn't hurt.
            }

            foreach (var v in childElement)
            {
                if (v is XmlElement dependentAssembly)
                {
                    DependentAssembly sourceAssembly = new DependentAssembly(dependentAssembly);

                    DependentAssembly targetAssembly = currentDependencies.FirstOrDefault(t => t.Name.Equals(sourceAssembly.Name));
                    
                    // Blocked source entries are never copied in, even when the target has no
                    // entry for them.
                    if (invalidAssemblies.Contains(sourceAssembly.Name))
                    {
                        continue;
                    }

                    if (targetAssembly == null)
                    {
                        targetChildElement.AppendChild(target.ImportXmlChildNode(dependentAssembly));
                    }
                    else
                    {
                        if (!DependentAssembly.AreEqual(sourceAssembly, targetAssembly))
                        {
                            targetChildElement.ReplaceChild(target.ImportXmlChildNode(sourceAssembly.Element), targetAssembly.Element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the file from disk, strips blocked elements and dependentAssembly entries, and
        /// writes it back; the file is rewritten even when nothing was removed.
        /// </summary>
        public static void ValidateFile(string file)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(file);
            ValidateFileRecursive(xDoc.DocumentElement);
            xDoc.Save(file); // Messy, but fine for now as config files are not large.
        }

        /// <summary>
        /// Removals are collected during the loop and applied after it, so the ChildNodes
        /// enumeration isn't changed while it runs. Removed elements and dependentAssembly entries
        /// are not descended into.
        /// </summary>
        private static void ValidateFileRecursive(XmlElement element)
        {
            var nodesToRemove = new System.Collections.Generic.List<XmlElement>();

            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement childEle)
                {
                    if (invalidElements.Contains(childEle.Name))
                    {
                        nodesToRemove.Add(childEle);
                        continue;
                    }

                    // A dependentAssembly is removed whole when any assemblyIdentity child has a
                    // blocked name attribute; its children are not searched for invalidElements.
                    if (child.Name == "dependentAssembly")
                    {
                        foreach (XmlNode depNode in child.ChildNodes)
                        {
                            if (depNode is XmlElement depChild &&
                                depChild.Name == "assemblyIdentity" &&
                                invalidAssemblies.Contains(depChild.GetAttribute("name")))
                            {
                                nodesToRemove.Add(childEle);
                            }
                        }

                        continue;
                    }
                    // All other elements are searched recursively, so blocked names are found at
                    // any depth.
                    ValidateFileRecursive(childEle);
                }
            }

            foreach (var e in nodesToRemove)
            {
                element.RemoveChild(e);
            }

        }
    }
}
