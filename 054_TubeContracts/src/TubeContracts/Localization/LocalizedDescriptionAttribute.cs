/*
 * Description attribute whose text is looked up by key in a resource type each time Description is
 * read. When the resource is missing or blank, it falls back to the key wrapped in double
 * brackets.
 */
using System;
using System.ComponentModel;
using System.Resources;

namespace TubeContracts.Localization
{
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private Type m_ResourceType;
        private string m_ResourceKey;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            m_ResourceType = resourceType;
            m_ResourceKey = resourceKey;
        }

        public override string Description
        {
            get
            {
                ResourceManager resMgr = new ResourceManager(m_ResourceType);
                string desc = resMgr.GetString(m_ResourceKey);
                if (!String.IsNullOrWhiteSpace(desc))
                {
                    return desc;
                }

                // Example: key "Speed" with no resource text returns "[[Speed]]", which shows the
                // missing translation on screen.
                return $"[[{m_ResourceKey}]]";
            }
        }

    }

}
