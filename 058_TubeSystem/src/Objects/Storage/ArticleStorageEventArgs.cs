/*
 * Event argument types for storage locations. Article arguments add an article id to the base
 * directory and storage type. Roll arguments take directory, article id and order and roll details
 * from a roll ticket. Order arguments carry the order.
 */
using System;
using System.IO;
using NLog;
using TubeContracts;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeSystem.Workflow;
using TubeSystem.Workflow.NetCounters;

namespace TubeSystem.Objects.Storage {
    public class ArticleStorageEventArgs : StorageEventArgs, IArticleStorageEventArgs {
        public ArticleStorageEventArgs(string path, string articleID, StoreIn storageType) : base(path, storageType)
            => ArticleID = articleID;

        public string ArticleID { get; }
    }

    public class RollStorageEventArgs : ArticleStorageEventArgs {
        private static Logger log = LogManager.GetCurrentClassLogger();

        public RollStorageEventArgs(IRollTicket roll)
            : base(roll.AbsoluteDirectory, roll.ArticleID, StoreIn.Roll) {
            // The base constructor's Directory setter has already tried to create this path before
            // this body runs; a failure here is only logged as a warning.
            try {
                System.IO.Directory.CreateDirectory(roll.AbsoluteDirectory);
            } catch (Exception e) {
                log.Warn(e, "Couldn't create roll directory {0}", roll.AbsoluteDirectory);
            }
            RollTicket = roll;
        }

        /// <summary>
        /// These read through the ticket on every access, so they follow any change to it.
        /// </summary>
        public string OrderName => RollTicket.OrderID;
        public int RollNumber => RollTicket.RollNumber;
        public string RollName => RollTicket.RollID;
        public IRollTicket RollTicket { get; private set; }
    }

    public class OrderStorageEventArgs : StorageEventArgs {
        public OrderStorageEventArgs(string path, IOrder order) : base(path, StoreIn.Order)
            => Order = order;
        
        public string OrderID => Order.OrderID;
        public IOrder Order { get; }
    }
}
