/*
 * A command-line tool that manages signed licenses. It runs one of four modes: it creates a key
 * pair, migrates an old license into a new license file, creates or updates a license file, or
 * lists a license or every known license name. All options are registered on the shared
 * Arguments.Instance, evaluated once, and then read by Main, GetValidity and AddLicense's callers.
 * When no mode switch is set, or a mode lacks its required options, control falls through to the
 * help text and exit code 1.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

using Newtonsoft.Json;

using AuxiliaryFunctions;
using AuxiliaryFunctions.CommandLineParser;
using Brilato.Licensing;
using TubeBase;
using System.Linq;

namespace LicenseTool
{
    class Program
    {
        private static readonly AssemblyResolver assemblyResolver = new AssemblyResolver();

        static void Main(string[] args)
        {
            // Pattern-style keys are later looked up by the identical string, so changing a
            // pattern means changing every lookup that repeats it. Their capture groups appear in
            // Values in group order.
            Arguments.Instance
                .AddArgument("CreateKeys")
                .AddArgument("MigrateLicense")
                .AddArgument("CreateLicense")
                .AddArgument("ListLicenses")
                .AddArgument("OldLicenseDir", 1)
                .AddArgument("LicenseIDs", 1)
                .AddArgument("KeyFile", 1)
                .AddArgument("LicenseFile", 1)
                .AddArgument("ProductionVersion", 1)
                .AddArgument("Customer", 1)
                .AddArgument("Project", 1)
                .AddArgument("SerialNumber", 1)
                .AddArgument("RemoveLicenses", 1)
                .AddArgument("AddLicenses", 1)
                .AddArgument(@"AddLimitedLicense\s+(\S+)\s+(\d{1,2})\.(\d{1,2})\.(\d\d\d\d)")
                .AddArgument("Issuer", 1)
                .AddArgument(@"ProlongationLimit\s+(\d+)");
            // Must run before any IsSet or Values access below, since those read the evaluated
            // state.
            Arguments.Instance.EvaluateArguments(args);

            // If KeyFile is missing, this branch does nothing and execution reaches the help text.
            if (Arguments.Instance["CreateKeys"].IsSet)
            {
                if (Arguments.Instance["KeyFile"].IsSet)
                {
                    var baseVal = Arguments.Instance["KeyFile"].Values[0];
                    // Either key file name may be passed. For example, "keys/app.private" is
                    // reduced to "keys/app", which then yields "keys/app.private" and
                    // "keys/app.public".
                    if (baseVal.EndsWith(".public",StringComparison.OrdinalIgnoreCase)
                        || baseVal.EndsWith(".private", StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        baseVal = Path.Combine(Path.GetDirectoryName(baseVal), Path.GetFileNameWithoutExtension(baseVal));
                    }
                    var privateKeyFileName = baseVal + ".private";
                    var publicKeyFileName = baseVal + ".public";

                    LicenseFactory.CreateKeys(privateKeyFileName, publicKeyFileName);
                    Console.WriteLine("Created " + privateKeyFileName + " and " + publicKeyFileName);
                    return;
                }
            }
            else if (Arguments.Instance["MigrateLicense"].IsSet)
            {
                // All four options are required; otherwise control falls through to the help text.
                if (Arguments.Instance["OldLicenseDir"].IsSet
                    && Arguments.Instance["KeyFile"].IsSet
                    && Arguments.Instance["LicenseIDs"].IsSet
                    && Arguments.Instance["LicenseFile"].IsSet)
                {
                    var keyFile = Arguments.Instance["KeyFile"].Values[0];
                    var licenseFile = Arguments.Instance["LicenseFile"].Values[0];

                    // A non-empty existing license file is deleted, so the migrated license is not
                    // built on top of it. An empty file is left in place.
                    if (File.Exists(licenseFile) && new FileInfo(licenseFile).Length > 0)
                    {
                        File.Delete(licenseFile);
                    }

                    if (!File.Exists(keyFile))
                    {
                        Console.WriteLine("Can't migrate since KeyFile '" + keyFile + "' doesn't exist.");
                        Environment.Exit(1);
                        return;
                    }

                    // Split on commas without trimming, so "A, B" yields " B" as the second ID.
                    var licenseIDs = Arguments.Instance["LicenseIDs"].Values[0].Split(',');
                    var oldLic = new BaseLicenseService();
                    oldLic.InstallLicense(licenseIDs, Arguments.Instance["OldLicenseDir"].Values[0], null);
                    // Only a valid old license is converted; otherwise the tool exits with code 1
                    // and writes nothing.
                    if (oldLic.IsValid)
                    {
                        var newLic = LicenseFactory.CreateLicense(
                            licenseFile
                            , keyFile
                            , oldLic
                        );
                        newLic.Store();
                        Console.WriteLine("Migrated '" + oldLic.FileName + "' to LicenseFile '" + licenseFile + "'.");
                    }
                    else
                    {
                        Console.WriteLine("Couldn't read old license.");
                        Environment.Exit(1);
                    }
                    return;
                }
            }
            else if (Arguments.Instance["CreateLicense"].IsSet)
            {
                if (Arguments.Instance["KeyFile"].IsSet && Arguments.Instance["LicenseFile"].IsSet)
                {
                    // The issuer is recorded on every license entry added below.
                    string issuer = null;
                    if (Arguments.Instance["Issuer"].IsSet)
                    {
                        issuer = Arguments.Instance["Issuer"].Values[0];
                    }

                    // default the issuer
                    if (string.IsNullOrWhiteSpace(issuer))
                    {
                        issuer = Environment.UserName;
                    }

                    // int.MaxValue leaves the prolongation limit effectively unbounded. If
                    // TryParse fails, for example on a number beyond int range, it sets the value
                    // to 0, and AddLicense then accepts a limited license only when its computed
                    // day total is negative.
                    var prollongationLimit = int.MaxValue;
                    if (Arguments.Instance[@"ProlongationLimit\s+(\d+)"].IsSet)
                    {
                        int.TryParse(Arguments.Instance[@"ProlongationLimit\s+(\d+)"].Values[0], out prollongationLimit);
                    }

                    var keyFile = Arguments.Instance["KeyFile"].Values[0];
                    var licenseFile = Arguments.Instance["LicenseFile"].Values[0];

                    // Returns normally here, so the process ends with exit code 0.
                    if (!File.Exists(keyFile))
                    {
                        Console.WriteLine("Can't migrate since KeyFile '" + keyFile + "' doesn't exist.");
                        return;
                    }

                    // This is checked before the factory call. It decides whether Project is
                    // written to the license and whether the final message says Updated or
                    // Created.
                    bool alreadyExisted = File.Exists(licenseFile);
                    ILicenseCreation creator = LicenseFactory.CreateLicense(licenseFile, keyFile, null);

                    if (Arguments.Instance["Customer"].IsSet)
                    {
                        creator.SetCustomer(Arguments.Instance["Customer"].Values[0]);
                    }

                    // "none" is the project tag for added entries when Project is absent. On an
                    // existing file, Project only tags new entries and leaves the stored project
                    // unchanged.
                    string project = "none";
                    if (Arguments.Instance["Project"].IsSet)
                    {
                        project = Arguments.Instance["Project"].Values[0];
                        if (!alreadyExisted)
                        {
                            // initial license
                            creator.SetProject(Arguments.Instance["Project"].Values[0]);
                        }
                    }
                    if (Arguments.Instance["LicenseIDs"].IsSet)
                    {
                        var licenseIDs = Arguments.Instance["LicenseIDs"].Values[0].Split(',');
                        foreach (var licId in licenseIDs)
                        {
                            creator.LicenseIDs.Add(licId);
                        }
                    }
                    if (Arguments.Instance["SerialNumber"].IsSet)
                    {
                        creator.SetSystemSN(Arguments.Instance["SerialNumber"].Values[0]);
                    }
                    if (Arguments.Instance["ProductionVersion"].IsSet)
                    {
                        creator.SetProductionVersion(Arguments.Instance["ProductionVersion"].Values[0]);
                    }

                    // Removals run before additions, so a license named in both lists ends up
                    // added. An unknown name exits with code 1 before Store is reached.
                    if (Arguments.Instance["RemoveLicenses"].IsSet)
                    {
                        var licensesToBeRemoved = Arguments.Instance["RemoveLicenses"].Values[0].Split(',');
                        foreach (var licenseToBeRemoved in licensesToBeRemoved)
                        {
                            // Accepts either the enum name or its Description text; see
                            // FromDescription.
                            if (FromDescription(licenseToBeRemoved, out Licenses toBeRemoved))
                            {
                                creator.RemoveLicense(toBeRemoved);
                            }
                            else
                            {
                                Console.WriteLine("Unknown license: " + licenseToBeRemoved);
                                Environment.Exit(1);
                                return;
                            }
                        }
                    }

                    if (Arguments.Instance["AddLicenses"].IsSet)
                    {
                        var licensesToBeRemoved = Arguments.Instance["AddLicenses"].Values[0].Split(',');
                        foreach (var licenseToBeRemoved in licensesToBeRemoved)
                        {
                            if (FromDescription(licenseToBeRemoved, out Licenses toBeAdded))
                            {
                                // DateTime.MaxValue marks the entry as unlimited.
                                creator.AddLicense(toBeAdded, DateTime.MaxValue, issuer, project);
                            }
                            else
                            {
                                Console.WriteLine("Unknown license: " + licenseToBeRemoved);
                                Environment.Exit(1);
                                return;
                            }
                        }
                    }

                    if (Arguments.Instance[@"AddLimitedLicense\s+(\S+)\s+(\d{1,2})\.(\d{1,2})\.(\d\d\d\d)"].IsSet)
                    {
                        // GetValidity returns false only for an unknown license name. An
                        // impossible date, such as day 31 of month 2, makes the DateTime
                        // constructor throw instead.
                        if (!GetValidity(out var toBeAdded, out var validTill))
                        {
                            Console.WriteLine("Couldn't parse limited license to be added.");
                            Environment.Exit(1);
                            return;
                        }

                        // Rejected when the license's accumulated days would reach
                        // ProlongationLimit.
                        if (!AddLicense(prollongationLimit, creator, issuer, toBeAdded, validTill, project))
                        {
                            Console.WriteLine("Limited license not added since prolonged too often: " + licenseFile);
                            Environment.Exit(1);
                            return;
                        }
                    }

                    // Reached only after every requested change succeeded.
                    creator.Store();

                    var verb = alreadyExisted ? "Updated" : "Created";
                    Console.WriteLine(verb + " " + licenseFile);
                    return;
                }
            }
            else if (Arguments.Instance["ListLicenses"].IsSet)
            {
                // KeyFile is optional when listing; null is passed when it is absent.
                string publicKeyFile = null;
                if (Arguments.Instance["KeyFile"].IsSet)
                {
                    publicKeyFile = Arguments.Instance["KeyFile"].Values[0];
                }

                if (Arguments.Instance["LicenseFile"].IsSet)
                {
                    var license = LicenseFactory.ReadLicense(Arguments.Instance["LicenseFile"].Values[0],
                        publicKeyFile);
                    if (license.IsValid)
                    {
                        Console.WriteLine("Valid License:");
                    }
                    else
                    {
                        Console.WriteLine("Invalid License:");
                    }
                    // The license is serialized whether or not it validated, so an invalid license
                    // can still be inspected.
                    Console.WriteLine(JsonConvert.SerializeObject(license, Formatting.Indented));
                }
                else
                {
                    Console.WriteLine("Existing Licenses:");
                    // Prints the enum member names, not their Description texts.
                    foreach (var e in Enum.GetValues(typeof(Licenses)))
                    {
                        Licenses license_t = (Licenses)e;
                        Console.WriteLine(license_t);
                    }
                }

                return;
            }

            // Help is printed with exit code 1 for a missing mode or missing required options.
            Arguments.Instance.PrintHelp();
            Environment.Exit(1);
        }

        /// <summary>
        /// Reads the AddLimitedLicense captures: group 0 is the license name, and groups 1 to 3 are
        /// day, month and a four-digit year in d.m.yyyy order. The date is built before the name is
        /// resolved, so int.Parse and the DateTime constructor can throw before false is ever
        /// returned.
        /// </summary>
        internal static bool GetValidity(out Licenses toBeAdded, out DateTime validTill)
        {
            var day = int.Parse(Arguments.Instance[@"AddLimitedLicense\s+(\S+)\s+(\d{1,2})\.(\d{1,2})\.(\d\d\d\d)"].Values[1]);
            var month = int.Parse(Arguments.Instance[@"AddLimitedLicense\s+(\S+)\s+(\d{1,2})\.(\d{1,2})\.(\d\d\d\d)"].Values[2]);
            var year = int.Parse(Arguments.Instance[@"AddLimitedLicense\s+(\S+)\s+(\d{1,2})\.(\d{1,2})\.(\d\d\d\d)"].Values[3]);
            validTill = new DateTime(year, month, day);

            return FromDescription(Arguments.Instance[@"AddLimitedLicense\s+(\S+)\s+(\d{1,2})\.(\d{1,2})\.(\d\d\d\d)"].Values[0], out toBeAdded);
        }

        /// <summary>
        /// Totals the days this license has been or will be granted, counting overlaps between
        /// history entries once, not counting the still unused part of the current grant, and
        /// adding the days from today to validTill. The new entry is added only when that total is
        /// strictly below the limit. Example with day numbers: entries 0–30 and 20–50 give 30 + (30
        /// − 10) = 50. With today at 40, the 10 unused days are subtracted, giving 40. Adding up to
        /// day 100 adds 60, giving 100, which a limit of 100 rejects.
        /// </summary>
        private static bool AddLicense(int prolongationLimit
            , ILicenseCreation lic
            , string issuer
            , Licenses toBeAdded
            , DateTime validTill
            , string project)
        {
            // Uses the date only, so time of day does not shift the day counts.
            var now = DateTime.Now.Date;

            var daysValid = 0;
            // Starts at MinValue so the first history entry never counts as overlapping.
            var tillDate = DateTime.MinValue.Date;
            // The overlap check compares each entry only with the previous one in history order.
            // An entry overlapping an earlier but not the immediately preceding one is counted in
            // full.
            foreach (var item in lic.LicenseHistory.Where(l => l.License == toBeAdded))
            {
                if (tillDate > item.IssuedAt)
                {
                    // Removes the days this entry shares with the previous grant, which were
                    // already counted.
                    daysValid -= tillDate.Subtract(item.IssuedAt).Days;
                }

                tillDate = item.Validity.Date;
                // TimeSpan.Days truncates, so partial days are dropped.
                daysValid += item.Validity.Subtract(item.IssuedAt).Days;
            }

            // Days still remaining on the current grant are replaced by the new grant rather than
            // counted twice.
            if (tillDate > now)
            {
                daysValid -= tillDate.Subtract(now).Days;
            }

            // A validTill earlier than today adds a negative count.
            daysValid += validTill.Subtract(now).Days;

            if (daysValid < prolongationLimit)
            {
                lic.AddLicense(toBeAdded, validTill, issuer, project);
                return true;
            }
            return false;
        }

        /// <summary>
        /// First tries the enum member name, case-insensitively. Enum.TryParse also accepts numeric
        /// strings, including values that match no member. If that fails, returns the first member
        /// whose first DescriptionAttribute matches enumText case-insensitively. Otherwise returns
        /// false with result set to default.
        /// </summary>
        private static bool FromDescription<T>(string enumText, out T result)
            where T : struct, Enum
        {
            if (!Enum.TryParse(enumText, true, out result))
            {
                foreach (var e in Enum.GetValues(typeof(T)))
                {
                    var value = (T)e;
                    FieldInfo fieldInfo = typeof(T).GetField(value.ToString());

                    var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    // Members without a DescriptionAttribute are skipped.
                    if (attributes != null && attributes.Length > 0 && String.Compare(attributes[0].Description, enumText, true) == 0)
                    {
                        result = value;
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
            result = default;
            return false;
        }
    }
}
