/*
 * Describes a named set of characters as a name string plus a string of allowed characters. Plain
 * Alphabet instances ignore every later assignment to Name or Characters. CustomAlphabet sets
 * IsCustom, so its setters accept new non-blank values. AlphabetFactory builds the fixed ASCII
 * alphabets by joining three digit and letter strings, with a new instance on each get.
 */
using System;
using System.Xml.Serialization;

namespace JalbeNix.NumberRecognition
{
    public class Alphabet
    {
        private string m_Name;
        private string m_Characters;

        /// <summary>
        /// Assigns both fields directly, bypassing the setter checks, so an empty or blank name or
        /// character string is stored as given; the parameterless CustomAlphabet constructor relies
        /// on this to start with empty strings.
        /// </summary>
        public Alphabet(string name, string characters)
        {
            m_Name = name;
            m_Characters = characters;
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                // Ignored unless this is a custom alphabet and the value has a non-whitespace
                // character; for example, assigning "  " to a custom alphabet leaves the old name
                // in place.
                if (IsCustom && !string.IsNullOrWhiteSpace(value))
                    m_Name = value;
            }
        }

        public string Characters
        {
            get
            {
                return m_Characters;
            }
            set
            {
                // Same rule as Name: for a non-custom alphabet, or when the value is blank, the
                // current characters stay.
                if (IsCustom && !string.IsNullOrWhiteSpace(value))
                    m_Characters = value;
            }
        }

        /// <summary>
        /// Excluded from XML serialization, so a deserialized custom alphabet gets true only
        /// through the CustomAlphabet constructor chain, never from the stored data.
        /// </summary>
        [XmlIgnore]
        public bool IsCustom { get; protected set; }

        /// <summary>
        /// Returns the name, so wherever an alphabet is turned into a string it shows as, for
        /// example, "0-9a-z" rather than its characters.
        /// </summary>
        public override string ToString()
        {
            return this.m_Name;
        }
    }

    public class CustomAlphabet : Alphabet
    {
        /// <summary>
        /// Chains to the two-argument constructor with empty strings, so IsCustom is already true
        /// when the setters run afterwards and they can fill in non-blank values.
        /// </summary>
        [Obsolete("Only for CustomDeSerialization")]
        public CustomAlphabet()
            : this(string.Empty, string.Empty)
        {
        }

        public CustomAlphabet(string name, string characters)
            : base(name, characters)
        {
            IsCustom = true;
        }
    }

    public static class AlphabetFactory
    {
        public static string ASCIINumbers
        {
            get
            {
                return "0123456789";
            }
        }
        public static string ASCIIUpperLetters
        {
            get
            {
                return "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            }
        }
        public static string ASCIILowerLetters
        {
            get
            {
                return "abcdefghijklmnopqrstuvwxyz";
            }
        }
        /// <summary>
        /// Each factory getter builds a new Alphabet, so callers never share an instance; this one
        /// has the name "0-9" and 10 characters.
        /// </summary>
        public static Alphabet ASCIINumbersAlphabet
        {
            get
            {
                return new Alphabet("0-9", AlphabetFactory.ASCIINumbers);
            }
        }
        public static Alphabet ASCIINumbersAndLowerLettersAlphabet
        {
            get
            {
                // Digits come first, then lower-case letters, 36 characters in all.
                return new Alphabet("0-9a-z", AlphabetFactory.ASCIINumbers + AlphabetFactory.ASCIILowerLetters);
            }
        }
        public static Alphabet ASCIINumbersAndUpperLettersAlphabet
        {
            get
            {
                return new Alphabet("0-9A-Z", AlphabetFactory.ASCIINumbers + AlphabetFactory.ASCIIUpperLetters);
            }
        }
        public static Alphabet ASCIILowerLettersAlpabet
        {
            get
            {
                return new Alphabet("a-z", AlphabetFactory.ASCIILowerLetters);
            }
        }
        public static Alphabet ASCIILowerAndUpperLettersAlpabet
        {
            get
            {
                return new Alphabet("a-zA-Z", AlphabetFactory.ASCIILowerLetters + AlphabetFactory.ASCIIUpperLetters);
            }
        }
        public static Alphabet ASCIIUpperLettersAlpabet
        {
            get
            {
                return new Alphabet("A-Z", AlphabetFactory.ASCIIUpperLetters);
            }
        }
        public static Alphabet ASCIINumbersAndLettersAlpabet
        {
            get
            {
                // Upper-case, lower-case and digits are joined in that order, 62 characters in
                // all, the same order the name lists them.
                return new Alphabet("A-Za-z0-9", AlphabetFactory.ASCIIUpperLetters + AlphabetFactory.ASCIILowerLetters + AlphabetFactory.ASCIINumbers);
            }
        }
    }
}
