/*
 * Turns a configuration section of add, remove and clear elements into a dictionary of MapItem
 * values, keyed by name and ignoring case. Each MapItem links a name to a connection string name,
 * two namespaces and a factory name. GetConnect resolves that connection string from the
 * application configuration when it is called. Entries from a parent configuration level are
 * copied first, then changed by the child section's elements in document order.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Configuration;

namespace Jalnevia.Db.Code
{
    public class MapSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object context, XmlNode section)
        {
            return CreateStatic(parent, section);
        }

        private string GetAttribute(System.Xml.XmlNode node, string name)
        {
            System.Xml.XmlAttribute attr = node.Attributes[name];
            if (attr == null)
            {
                throw new ConfigurationErrorsException("Not Find Attribute Name '" + name + "'");
            }
            return attr.InnerText;
        }

        private object CreateStatic(object parent, XmlNode section)
        {
            Dictionary<string, MapItem> items;
            // At the top level the dictionary starts empty. Below that, the parent's entries are
            // copied with the parent's comparer, so the child's changes never alter the parent's
            // dictionary.
            if (parent == null)
            {
                items = new Dictionary<string, MapItem>(StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                var parentItems = (Dictionary<string, MapItem>)parent;
                items = new Dictionary<string, MapItem>(parentItems, parentItems.Comparer);
            }

            MapItem temp;
            foreach (XmlNode child in section.ChildNodes)
            {
                // All five attributes are required, and a missing one throws
                // ConfigurationErrorsException. An add with a name that already exists replaces
                // that entry.
                if (child.Name == "add")
                {
                    temp = new MapItem();
                    temp.Name = GetAttribute(child, "name");
                    temp.Namespace = GetAttribute(child, "namespace");
                    temp.LogicNamespace = GetAttribute(child, "logicnamespace");
                    temp.Target = GetAttribute(child, "target");
                    temp.Factory = GetAttribute(child, "factory");

                    items[temp.Name] = temp;
                }
                else if (child.Name == "remove")
                {
                    // Removing an absent name does nothing. Clear also drops inherited entries,
                    // and any other node, such as a comment, is skipped.
                    items.Remove(GetAttribute(child, "name"));
                }
                else if (child.Name.Equals("clear"))
                {
                    items.Clear();
                }
            }
            return items;
        }
    }

    public class MapItem
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get;internal set;
        }

        /// <summary>
        /// 数据库连接名
        /// </summary>
        public string Target
        {
            get;internal set;
        }

        /// <summary>
        /// 命名空间
        /// </summary>
        public string Namespace
        {
            get;
            internal set;
        }

        /// <summary>
        /// 逻辑层命令空间
        /// </summary>
        public string LogicNamespace { get;internal set; }

        /// <summary>
        /// 工厂类名
        /// </summary>
        public string Factory { get; set; }

        /// <summary>
        /// 取得链接字符串信息
        /// </summary>
        /// <returns></returns>
        public ConnectionStringSettings GetConnect()
        {
            // Target must name an entry under connectionStrings; otherwise
            // ConfigurationErrorsException is thrown.
            ConnectionStringSettings setting = System.Configuration.ConfigurationManager.ConnectionStrings[Target];
            if (setting == null)
            {
                throw new ConfigurationErrorsException("Not Find ConnectionStrings '" + Target + "'");
            }
            return setting;
        }   

    }
}
