/*
 * Implements the telnet "settings" command, which reads, writes, lists and watches public
 * properties of settings objects looked up by SettingsType. Execute first runs CanReallyExecute.
 * That method parses the arguments with COMMAND_REGEX, checks the type, property and accessors by
 * reflection and, for set, converts the value text. Execute then dispatches to Set, Get,
 * Subscribe, Unsubscribe or GetSettingsList. Subscriptions are kept per settings type as
 * (property, client) pairs, and one shared PropertyChanged handler stays attached to a settings
 * object while its type has any subscriber. OnPropertyChanged pushes each change to the matching
 * connected clients and drops disconnected ones.
 */
namespace JalbeNix.TelnetCommandServer.Commands
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using JalbeNix.ServiceRegistry;
    using TubeContracts.Configuration;

    public class SettingsCommand : Command
    {
        /// <summary>
        /// The first alternative takes a subcommand, a separator, Type.Property and an optional
        /// value, so "set Video.Gain 5" gives Video, Gain and "5". The second alternative takes a
        /// subcommand with an optional bare type, such as "list" or "list Video", and leaves
        /// property and value empty.
        /// </summary>
        private static readonly Regex COMMAND_REGEX = new Regex(@"^(?<subcommand>\w+)\W+(?<settingstype>\w+)\.(?<property>\w+)\s*(?<value>.*?)$|" +
                                                                 "^(?<subcommand>\\w+)\\W*(?<settingstype>\\w*)$");

        /// <summary>
        /// Created once so that RemoveEventHandler in Unsubscribe detaches the same delegate
        /// instance that Subscribe attached.
        /// </summary>
        private Delegate m_PropertyChangedDelegate;
        private const string COMMAND = "settings";
        /// <summary>
        /// A key exists only while it has at least one entry, which is also exactly when the shared
        /// handler is attached to that type's settings object.
        /// </summary>
        private Dictionary<SettingsType, List<(string prop, ICommandClient cli)>> m_Subscriptions = new Dictionary<SettingsType, List<(string, ICommandClient)>>();

        public SettingsCommand()
            : base(SettingsCommand.COMMAND, COMMAND_REGEX, true)
        {
            // Binds OnPropertyChanged by its name, so renaming that method makes this constructor
            // throw at run time.
            m_PropertyChangedDelegate = Delegate.CreateDelegate(typeof(PropertyChangedEventHandler), this, "OnPropertyChanged");
        }

        /// <summary>
        /// Validates the arguments and fills the outputs that Execute dispatches on; it returns
        /// true only for the subcommands set, get, subscribe, unsubscribe and list. A set value is
        /// converted here, so conversion errors reach Execute as exceptions.
        /// </summary>
        public bool CanReallyExecute(
            string command,
            string args,
            out string subcommand,
            out SettingsType settingsType,
            out string propertyName,
            out object value)
        {
            Match m = COMMAND_REGEX.Match(args);

            subcommand = m.Groups["subcommand"].Value.ToLower();
            settingsType = SettingsType.None;
            value = null;
            propertyName = null;

            if (m.Success)
            {
                // Parsing matches the enum names case-sensitively; a missing or unknown type falls
                // to the else branch, where only list is accepted.
                if (Enum.TryParse(m.Groups["settingstype"].Value, out settingsType))
                {
                    // A type without a settings object rejects every subcommand, list included.
                    ISettings settings = ServiceExtensions.Settings[settingsType];

                    if (settings != null)
                    {
                        propertyName = m.Groups["property"].Value;

                        PropertyInfo prop = settings.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);

                        if(prop != null)
                        {
                            switch (subcommand)
                            {
                                case "set":
                                    // Read-only properties and blank values are rejected before
                                    // any conversion is tried.
                                    if (prop.GetSetMethod() != null)
                                    {

                                        if (string.IsNullOrWhiteSpace(m.Groups["value"].Value))
                                        {
                                            return false;
                                        }

                                        value = ObjectFromString(prop.PropertyType, m.Groups["value"].Value);
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                    break;

                                case "get":
                                    if(prop.GetGetMethod() == null)
                                    {
                                        return false;
                                    }

                                    break;

                                case "subscribe":
                                case "unsubscribe":
                                    if (prop.GetGetMethod() == null)
                                    {
                                        return false;
                                    }

                                    // Watching needs a PropertyChanged event on the settings
                                    // object, because Subscribe attaches the shared handler to it.
                                    if(settings.GetType().GetEvent("PropertyChanged") == null)
                                    {
                                        return false;
                                    }
                                    break;

                                case "list":
                                    break;

                                default:
                                    return false;
                            }
                        }

                        // Also reached when the property does not exist; only "list Type", where
                        // the property group is empty, is valid then.
                        return prop != null || subcommand == "list";
                    }
                }
                else
                {
                    if(subcommand == "list")
                    {
                        return true;
                    }

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the value read back in Get's format, so a setter that adjusts the value shows
        /// the stored result. Exceptions thrown inside the setter reach the catch wrapped by
        /// reflection.
        /// </summary>
        public string Set(SettingsType settingsType, string property, object value)
        {
            ISettings settings = ServiceExtensions.Settings[settingsType];

            PropertyInfo prop = settings.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public);

            try
            {
                prop.SetValue(settings, value);
                return Get(settingsType, property);
            }
            catch (Exception e)
            {
                return "Error: " + e.Message;
            }
        }

        /// <summary>
        /// Assumes CanReallyExecute already confirmed the type, the settings object and a readable
        /// property; it does no checks of its own.
        /// </summary>
        public string Get(SettingsType settingsType, string property)
        {
            ISettings settings = ServiceExtensions.Settings[settingsType];

            PropertyInfo prop = settings.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public);

            object value = prop.GetValue(settings);

            return "result: " + ObjectToString(value);
        }

        /// <summary>
        /// Arrays print as "{ a, b }", recursing for nested arrays; a null value prints as empty.
        /// </summary>
        private string ObjectToString(object value)
        {
            if (value != null && value.GetType().IsArray)
            {
                List<string> aa = new List<string>();

                Array arr = value as Array;

                for(int i = 0; i < arr.Length; ++i)
                {
                    object o = arr.GetValue(i);
                    aa.Add(ObjectToString(o));
                }

                return "{ " + string.Join(", ", aa) + " }";
            }

            return $"{value}";
        }

        /// <summary>
        /// Parses text with the property type's TypeConverter. Array text may be wrapped in braces,
        /// matching ObjectToString's output: "{ 1, 2 }" is trimmed to "1, 2", split into "1" and
        /// "2", and each part is converted with the element type's converter into a two-element
        /// array.
        /// </summary>
        private object ObjectFromString(Type propType, string text)
        {
            if(propType.IsArray)
            {
                // Trim with characters strips every leading and trailing brace, not just one pair.
                text = text.Trim().Trim('{', '}').Trim();

                Type elemType = propType.GetElementType();

                if(elemType.IsArray)
                {
                    throw new ArgumentException($"Nested arrays are not yet supported. Please implement :-)");
                }

                // Text with no comma yields a one-element array; empty text yields a single empty
                // element string.
                string[] values = text.Split(',').Select(x => x.Trim()).ToArray();

                Array ret = Array.CreateInstance(elemType, values.Length);

                TypeConverter tc = TypeDescriptor.GetConverter(elemType);

                for(int i = 0; i < values.Length; ++i)
                {
                    object o = tc.ConvertFrom(values[i]);
                    ret.SetValue(o, i);
                }

                return ret;
            }

            TypeConverter converter = TypeDescriptor.GetConverter(propType);
            return converter.ConvertFrom(text);
        }

        /// <summary>
        /// Adding a (property, client) pair that already exists returns False. The handler is
        /// attached only when the type gets its first subscriber, so it is attached once per type.
        /// Results read "result: True" or "result: False" because bools format with a capital
        /// letter.
        /// </summary>
        public string Subscribe(ICommandClient cli, SettingsType settingsType, string property)
        {
            ISettings settings = ServiceExtensions.Settings[settingsType];
            EventInfo evt = settings.GetType().GetEvent("PropertyChanged");

            if(evt == null)
            {
                return $"result: {false}";
            }

            // Tuple equality compares both the property name and the client.
            if (m_Subscriptions.ContainsKey(settingsType) && m_Subscriptions[settingsType].Contains((property, cli)))
            {
                return $"result: {false}";
            }

            if (!m_Subscriptions.ContainsKey(settingsType))
            {
                m_Subscriptions.Add(settingsType, new List<(string prop, ICommandClient cli)>());
                evt.AddEventHandler(settings, m_PropertyChangedDelegate);
            }

            m_Subscriptions[settingsType].Add((property, cli));

            return $"result: {true}";

        }

        /// <summary>
        /// Removing the last pair for a type drops the key and detaches the shared handler, undoing
        /// what Subscribe did for the first pair.
        /// </summary>
        public string Unsubscribe(ICommandClient cli, SettingsType settingsType, string property)
        {
            ISettings settings = ServiceExtensions.Settings[settingsType];
            EventInfo evt = settings.GetType().GetEvent("PropertyChanged");

            if (m_Subscriptions.ContainsKey(settingsType) && m_Subscriptions[settingsType].Contains((property, cli)))
            {
                List<(string prop, ICommandClient cli)> entries = m_Subscriptions[settingsType];

                entries.Remove((property, cli));

                if(entries.Count == 0)
                {
                    m_Subscriptions.Remove(settingsType);
                    evt.RemoveEventHandler(settings, m_PropertyChangedDelegate);
                }


                return $"result: {true}";
            }

            return $"result: {false}";
        }

        /// <summary>
        /// With None, lists every initialized settings object as "Name: {types}", padding after the
        /// colon to the longest class name so the braces line up; for example, Audio and Network
        /// give "Audio:   {...}" and "Network: {...}". Otherwise it lists the public property names
        /// of the chosen type's settings object.
        /// </summary>
        public string GetSettingsList(SettingsType settingsType)
        {
            if (settingsType == SettingsType.None)
            {
                List<string> aa = new List<string>();

                // Seeded with null so the first element is taken; after that the longer name wins,
                // and ties go to the later element.
                string str = ServiceExtensions.Settings.InitializedSettings.Aggregate((ISettings)null, (max, cur) => max != null && (max.GetType().Name.Length > cur.GetType().Name.Length) ? max : cur).GetType().Name;

                foreach (ISettings set in ServiceExtensions.Settings.InitializedSettings)
                {
                    string name = set.GetType().Name;

                    aa.Add(name + ": " + new string(' ', str.Length - name.Length) + "{" + string.Join(", ", set.Types) + "}");
                }

                // Lines are sorted alphabetically after formatting, not kept in enumeration order.
                return string.Join(Environment.NewLine, aa.OrderBy(x => x));
            }
            else
            {
                IEnumerable<string> names = ServiceExtensions.Settings[settingsType].GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Select(p => p.Name);

                return "result: {" + string.Join(", ", names) + "}";
            }
        }

        /// <summary>
        /// Invalid arguments return the help text, and any exception, such as a failed value
        /// conversion, returns its message followed by the help.
        /// </summary>
        public override string Execute(ICommandClient cli, string command, string args)
        {
            try
            {
                if(!CanReallyExecute(command, args, out string subcommand, out SettingsType settingsType, out string propertyName, out object value))
                {
                    return GetHelp();
                }

                switch (subcommand)
                {
                    case "set":
                        return Set(settingsType, propertyName, value);

                    case "get":
                        return Get(settingsType, propertyName);

                    case "unsubscribe":
                        return Unsubscribe(cli, settingsType, propertyName);

                    case "subscribe":
                        return Subscribe(cli, settingsType, propertyName);

                    case "list":
                        return GetSettingsList(settingsType);

                    default:
                        break;
                }

                // CanReallyExecute accepts only the five subcommands handled above, so this line
                // is a fallback.
                return GetHelp();
            }
            catch(Exception e)
            {
                return e.Message + Environment.NewLine + GetHelp();
            }
        }

        /// <summary>
        /// Runs on the settings object's PropertyChanged event once it is attached. A settings
        /// object may report several types, and each subscribed type is notified separately with a
        /// line such as "Video.Gain: 5" followed by CRLF.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(sender is ISettings set)
            {
                foreach(SettingsType settingsType in set.Types)
                {
                    if (m_Subscriptions.ContainsKey(settingsType))
                    {
                        // Materialised with ToList because Unsubscribe below removes entries from
                        // this same list, which would break a lazy enumeration.
                        IEnumerable<ICommandClient> clis = m_Subscriptions[settingsType].Where(sub => sub.prop == e.PropertyName).Select(sub => sub.cli).ToList();

                        object newVal = sender.GetType().GetProperty(e.PropertyName, BindingFlags.Instance | BindingFlags.Public).GetValue(sender);

                        foreach (ICommandClient cli in clis)
                        {
                            if(cli.IsConnected)
                            {
                                string str = $"{settingsType}.{e.PropertyName}: {newVal}\r\n";
                                cli.Send(str);
                            }
                            else
                            {
                                // Disconnected clients are removed only here, the next time a
                                // property they watch changes.
                                this.Unsubscribe(cli, settingsType, e.PropertyName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returned for any invalid input and appended after exception messages.
        /// </summary>
        public override string GetHelp()
        {
            return "settings lists, gets, sets and subscribes TubeScan settings" + Environment.NewLine +
                "Usage: settings (list [<SettingsType>] | (get | subscribe | unsubscribe) <SettingsType>.<Property> | set <SettingsType>.<Property> <value>)";
        }
    }
}
