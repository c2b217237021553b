/*
 * Holds three lower-cased text conditions for a roll list and decides whether a roll ticket passes
 * them. Each setter lower-cases its input and raises a change notification only when the stored
 * value really changes, so HasMatch can compare against text that is already lower case. HasMatch
 * joins the conditions by CombineMode, Reset clears the three texts, and IsEmpty reports whether
 * all of them are blank.
 */
namespace JalbeNix.QLink.UI
{
    using System.Linq;
    using TubeContracts.Enums;
    using TubeContracts.Pattern;
    using TubeContracts.QLink;

    public class RollListFilter : NotifyPropertyChanged
    {
        /// <summary>
        /// The fields start empty, not null, so a new filter counts as empty, and in And mode it
        /// passes every roll.
        /// </summary>
        private string m_RollID = string.Empty;
        private string m_ArticleID = string.Empty;
        private string m_OrderID = string.Empty;
        private ConditionCombineMode m_CombineMode;

        public string OrderID
        {
            get
            {
                return this.m_OrderID;
            }
            set
            {
                // Lower-casing before the comparison means "ABC" after "abc" is no change and
                // raises no notification; the value must not be null, since ToLower is called on
                // it.
                value = value.ToLower();

                if (value != this.m_OrderID)
                {
                    this.m_OrderID = value;
                    this.NotifyPropertyChange("OrderID");
                }
            }
        }

        public string ArticleID
        {
            get
            {
                return this.m_ArticleID;
            }
            set
            {
                // Same rule as OrderID: compared and stored in lower case.
                value = value.ToLower();

                if (value != this.m_ArticleID)
                {
                    this.m_ArticleID = value;
                    this.NotifyPropertyChange("ArticleID");
                }
            }
        }

        public string RollID
        {
            get
            {
                return this.m_RollID;
            }
            set
            {
                // Same rule as OrderID: compared and stored in lower case.
                value = value.ToLower();

                if (value != this.m_RollID)
                {
                    this.m_RollID = value;
                    this.NotifyPropertyChange("RollID");
                }
            }
        }

        public ConditionCombineMode CombineMode
        {
            get
            {
                return this.m_CombineMode;
            }
            set
            {
                if (value != this.m_CombineMode)
                {
                    this.m_CombineMode = value;
                    this.NotifyPropertyChange("CombineMode");
                }
            }
        }

        internal bool HasMatch(IRollTicket roll)
        {
            // The ticket's OrderID, OrderDescription, ArticleID and ArticleDescription must be
            // non-null, since they are lower-cased.
            bool ContainsOrder(IRollTicket d)
            {
                // The condition is met by either the ID or the description: order text "12"
                // matches an order with ID "A120" or a description containing "12".
                return !string.IsNullOrEmpty(this.m_OrderID) &&
                       (d.OrderID.ToLower().Contains(this.m_OrderID) ||
                        d.OrderDescription.ToLower().Contains(this.m_OrderID));
            }

            bool ContainsRollID(IRollTicket e)
            {
                return !string.IsNullOrEmpty(this.m_RollID) &&
                       (e.RollID.ToLower().Contains(this.m_RollID) ||
                        e.RollDescription.ToLower().Contains(this.m_RollID));
            }

            bool ContainsArticle(IRollTicket a)
            {
                return !string.IsNullOrEmpty(this.m_ArticleID) &&
                       (a.ArticleID.ToLower().Contains(this.m_ArticleID) ||
                        a.ArticleDescription.ToLower().Contains(this.m_ArticleID));
            }

            // Each helper returns false for an empty condition, so the And branch tests emptiness
            // itself to treat a blank condition as met.
            switch (this.m_CombineMode)
            {
                case ConditionCombineMode.And:
                    // An empty condition counts as met, so with all empty every roll matches.
                    // RollID "ab" with no order or article matches any roll whose ID or description
                    // contains "ab".
                    return (string.IsNullOrEmpty(this.m_RollID) || ContainsRollID(roll))
                        && (string.IsNullOrEmpty(this.m_OrderID) || ContainsOrder(roll))
                        && (string.IsNullOrEmpty(this.m_ArticleID) || ContainsArticle(roll));
                case ConditionCombineMode.Or:
                    // Here an empty condition never matches, so with all empty no roll matches.
                    return ContainsRollID(roll) || ContainsOrder(roll) || ContainsArticle(roll);
            }

            // Reached for any CombineMode value not handled above; such a filter matches no roll.
            return false;
        }

        internal void Reset()
        {
            // The chained assignment runs right to left through the setters, so each field that
            // was not already empty raises its own notification; CombineMode is kept.
            this.RollID = this.OrderID = this.ArticleID = string.Empty;
        }

        /// <summary>
        /// Ignores CombineMode: this is true when all three texts are empty, even though in Or mode
        /// such a filter matches nothing.
        /// </summary>
        internal bool IsEmpty()
        {
            return string.IsNullOrEmpty(this.m_RollID)
                   && string.IsNullOrEmpty(this.m_OrderID)
                   && string.IsNullOrEmpty(this.m_ArticleID);
        }
    }
}
