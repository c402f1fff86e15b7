using System;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Dorrabex.EvneNo.Web.Models
{
    public partial class EvneNoEntities : DbContext
    {
        static EvneNoEntities()
        {
            Database.SetInitializer<EvneNoEntities>(null);
        }

        public EvneNoEntities()
            : base("name=EvneNoEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public virtual DbSet<qmATR> qmATR { get; set; }
        public virtual DbSet<qmAppointment> qmAppointment { get; set; }
        public virtual DbSet<qmAppointmentDisable> qmAppointmentDisable { get; set; }
        public virtual DbSet<qmAutoTransferHistory> qmAutoTransferHistory { get; set; }
        public virtual DbSet<qmAutoTransferRule> qmAutoTransferRule { get; set; }
        public virtual DbSet<qmBranch> qmBranch { get; set; }
        public virtual DbSet<qmBranchGroup> qmBranchGroup { get; set; }
        public virtual DbSet<qmBranchGroupMatch> qmBranchGroupMatch { get; set; }
        public virtual DbSet<qmChat> qmChat { get; set; }
        public virtual DbSet<qmConfig> qmConfig { get; set; }
        public virtual DbSet<qmConnection> qmConnection { get; set; }
        public virtual DbSet<qmCounterDisplay> qmCounterDisplay { get; set; }
        public virtual DbSet<qmCustomer> qmCustomer { get; set; }
        public virtual DbSet<qmDSSchedule> qmDSSchedule { get; set; }
        public virtual DbSet<qmDSTerminal> qmDSTerminal { get; set; }
        public virtual DbSet<qmDigitalSignage> qmDigitalSignage { get; set; }
        public virtual DbSet<qmGenerateTicketItem> qmGenerateTicketItem { get; set; }
        public virtual DbSet<qmGenerateTicketRule> qmGenerateTicketRule { get; set; }
        public virtual DbSet<qmGenerateTicketTerminal> qmGenerateTicketTerminal { get; set; }
        public virtual DbSet<qmInterface> qmInterface { get; set; }
        public virtual DbSet<qmKiosk> qmKiosk { get; set; }
        public virtual DbSet<qmLicense> qmLicense { get; set; }
        public virtual DbSet<qmLimitRule> qmLimitRule { get; set; }
        public virtual DbSet<qmLog> qmLog { get; set; }
        public virtual DbSet<qmLoginLog> qmLoginLog { get; set; }
        public virtual DbSet<qmMDResponsibility> qmMDResponsibility { get; set; }
        public virtual DbSet<qmMacro> qmMacro { get; set; }
        public virtual DbSet<qmMainDisplay> qmMainDisplay { get; set; }
        public virtual DbSet<qmMainDisplayFlash> qmMainDisplayFlash { get; set; }
        public virtual DbSet<qmModule> qmModule { get; set; }
        public virtual DbSet<qmModuleDefinition> qmModuleDefinition { get; set; }
        public virtual DbSet<qmReport> qmReport { get; set; }
        public virtual DbSet<qmReportLog> qmReportLog { get; set; }
        public virtual DbSet<qmSQL> qmSQL { get; set; }
        public virtual DbSet<qmScheduleBranch> qmScheduleBranch { get; set; }
        public virtual DbSet<qmScheduleDS> qmScheduleDS { get; set; }
        public virtual DbSet<qmScreenDesign> qmScreenDesign { get; set; }
        public virtual DbSet<qmSegment> qmSegment { get; set; }
        public virtual DbSet<qmService> qmService { get; set; }
        public virtual DbSet<qmStatus> qmStatus { get; set; }
        public virtual DbSet<qmStatusTerminal> qmStatusTerminal { get; set; }
        public virtual DbSet<qmSurvey> qmSurvey { get; set; }
        public virtual DbSet<qmSurveyAnswer> qmSurveyAnswer { get; set; }
        public virtual DbSet<qmSurveyBranchMatch> qmSurveyBranchMatch { get; set; }
        public virtual DbSet<qmSurveyFill> qmSurveyFill { get; set; }
        public virtual DbSet<qmSurveyFillAnswer> qmSurveyFillAnswer { get; set; }
        public virtual DbSet<qmSurveyQuestion> qmSurveyQuestion { get; set; }
        public virtual DbSet<qmTerminal> qmTerminal { get; set; }
        public virtual DbSet<qmTerminalConnection> qmTerminalConnection { get; set; }
        public virtual DbSet<qmTicket> qmTicket { get; set; }
        public virtual DbSet<qmTicketHistory> qmTicketHistory { get; set; }
        public virtual DbSet<qmTransfer> qmTransfer { get; set; }
        public virtual DbSet<qmTransferRule> qmTransferRule { get; set; }
        public virtual DbSet<qmTransferRuleGroup> qmTransferRuleGroup { get; set; }
        public virtual DbSet<qmTransferService> qmTransferService { get; set; }
        public virtual DbSet<qmTrigger> qmTrigger { get; set; }
        public virtual DbSet<qmTriggerCorrespond> qmTriggerCorrespond { get; set; }
        public virtual DbSet<qmUser> qmUser { get; set; }
        public virtual DbSet<qmUserBranch> qmUserBranch { get; set; }
        public virtual DbSet<qmUserRole> qmUserRole { get; set; }
        public virtual DbSet<qmVotebook> qmVotebook { get; set; }
    }
}
