/*
 * Provides a catch-all carrier that combines positioning strings, a report type, a block of report
 * metrics and lists of queue entities (branches, customers, services, segments, terminals, users,
 * macros and others). The constructor fills every object and list member, so callers can read
 * members or add items without null checks. The string members start as null.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Dtos
{
    public class GenericDTO
    {
        /// <summary>
        /// Every list starts empty and every nested object starts with default values. None of them
        /// is shared with another instance.
        /// </summary>
        public GenericDTO()
        {
            this.Detail = new Detail();
            this.Property = new Property();
            this.PropertyNames = new PropertyNames();
            Branches = new List<qmBranch>();
            Details = new List<Detail>();
            this.Properties = new List<Property>();
            Appointments = new List<qmAppointment>();
            BranchList = new List<qmBranch>();
            Customers = new List<qmCustomer>();
            Services = new List<qmService>();
            Segments = new List<qmSegment>();
            Terminals = new List<qmTerminal>();
            Users = new List<qmUser>();
            Macros = new List<qmMacro>();
            UserBranches = new List<qmUserBranch>();
        }
        public string Type { get; set; }
        public string Identify { get; set; }
        /// <summary>
        /// Left, Top, Width and Height are kept as raw strings, and nothing here parses or
        /// validates them.
        /// </summary>
        public string Left { get; set; }
        public string Top { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string ReportType { get; set; }
        public Property Property { get; set; }
        public Detail Detail { get; set; }
        public PropertyNames PropertyNames { get; set; }
        /// <summary>
        /// Branches and BranchList are separate lists of the same type. Filling one leaves the
        /// other unchanged.
        /// </summary>
        public List<qmBranch> Branches { get; set; }
        public List<Detail> Details { get; set; }

        public List<Property> Properties { get; set; }

        public List<qmAppointment> Appointments { get; set; }


        public List<qmBranch> BranchList { get; set; }
        public List<qmCustomer> Customers { get; set; }
        public List<qmService> Services { get; set; }
        public List<qmSegment> Segments { get; set; }
        public List<qmTerminal> Terminals { get; set; }
        public List<qmUser> Users { get; set; }
        public List<qmMacro> Macros { get; set; }
        public List<qmUserBranch> UserBranches { get; set; }
    }

    /// <summary>
    /// A bare id and name pair, both held as strings.
    /// </summary>
    public class Detail
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Property
    {
        /// <summary>
        /// Both strings start empty rather than null, so they are only null if a caller assigns
        /// null.
        /// </summary>
        public Property()
        {
            PropertyName = "";
            PropertyType = "";
        }
        public string PropertyName { get; set; }
        public string PropertyType { get; set; }
    }

    /// <summary>
    /// Counts are doubles, and every time span defaults to zero. PerformancePerc and the min, max
    /// and average figures are only stored here, and the caller must fill them in.
    /// </summary>
    public class PropertyNames
    {
        public double TotalTicket { get; set; }
        public double TotalVisit { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string FullName { get; set; }
        public double CalledTicket { get; set; }
        public double NoShowTicket { get; set; }
        public double PerformancePerc { get; set; }
        public System.TimeSpan MinimumProcessTime { get; set; }
        public System.TimeSpan MaximumProcessTime { get; set; }
        public System.TimeSpan AverageProcessTime { get; set; }
        public System.TimeSpan MinimumWaitingTime { get; set; }
        public System.TimeSpan MaximumWaitingTime { get; set; }
        public System.TimeSpan AverageWaitingTime { get; set; }

        public System.TimeSpan MinimumOperationTime { get; set; }
        public System.TimeSpan MaximumOperationTime { get; set; }
        public System.TimeSpan AverageOperationTime { get; set; }
    }
}
