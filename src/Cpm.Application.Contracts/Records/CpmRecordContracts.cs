/*
 * Defines the data shapes for component records, record plans and lashed records, with event
 * objects for records and plans. Record and plan outputs reuse the shared display base and add the
 * part project name and order code; plans also carry serial numbers and a name. Create inputs fix
 * the component, project and order links. A record's update can change only its time and casting
 * bed, and a plan's only its time. The plan list input reuses the record list input's filters.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.Cpm.InventoryManagement.Dtos;

namespace Zalvotia.Ics.Cpm.Records
{
    public interface ICpmRecordAppService : IApplicationService
    {
    }

    public interface ICpmRecordPlanAppService : IApplicationService
    {
    }

    public interface ICpmLashedRecordAppService : IApplicationService
    {
    }
}

namespace Zalvotia.Ics.Cpm.Records.Dtos
{
    public class CpmRecordDto : CpmComponentDisplayDto
    {
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        /// <summary>
        /// Nullable, so a record need not name a casting bed.
        /// </summary>
        public Guid? PedestalId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid PartProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DetailOrderId { get; set; }
        public string PartProjectName { get; set; }
        public string OrderCode { get; set; }
    }

    public class CreateCpmRecordDto
    {
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public Guid? PedestalId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid PartProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DetailOrderId { get; set; }
    }

    /// <summary>
    /// Only RecordTime and PedestalId are carried, so the component and order links stay as they
    /// were created.
    /// </summary>
    public class UpdateCpmRecordDto
    {
        public DateTime RecordTime { get; set; }
        public Guid? PedestalId { get; set; }
    }

    public class CpmRecordPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
    {
        public Guid? ProjectId { get; set; }
        public Guid? UnitProjectId { get; set; }
        public Guid? PartProjectId { get; set; }
        public Guid? OrderId { get; set; }
    }

    public class CpmRecordPlanDto : CpmComponentDisplayDto
    {
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid PartProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DetailOrderId { get; set; }
        public string PartProjectName { get; set; }
        public string OrderCode { get; set; }
        /// <summary>
        /// CpmCheckItemSerialNumber is a string, while the order and order-line serial numbers are
        /// ints.
        /// </summary>
        public string CpmCheckItemSerialNumber { get; set; }
        public int CpmOrderSerialNumber { get; set; }
        public int CpmOrderDetailSerialNumber { get; set; }
        public string Name { get; set; }
    }

    public class CreateCpmRecordPlanDto
    {
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid PartProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DetailOrderId { get; set; }
    }

    public class UpdateCpmRecordPlanDto
    {
        public DateTime RecordTime { get; set; }
    }

    /// <summary>
    /// Inherits the project, unit project, part project and order filters of the record list input
    /// and adds none.
    /// </summary>
    public class CpmRecordPlanPagedAndSortedResultRequestDto : CpmRecordPagedAndSortedResultRequestDto
    {
    }

    public class CpmLashedRecordDto : CreationAuditedEntityDto<Guid>
    {
        public Guid RecordId { get; set; }
        /// <summary>
        /// State is a plain int here, not a CpmComponentState.
        /// </summary>
        public int State { get; set; }
        public string Inspector { get; set; }
        public string ProjectName { get; set; }
        public string UnitProjectName { get; set; }
        /// <summary>
        /// RecordCode and the two names are display values taken from the linked record and its
        /// projects.
        /// </summary>
        public string RecordCode { get; set; }
    }

    public class CreateCpmLashedRecordDto
    {
        public Guid RecordId { get; set; }
        public int State { get; set; }
        public string Inspector { get; set; }
    }

    public class UpdateCpmLashedRecordDto : CreateCpmLashedRecordDto
    {
    }

    /// <summary>
    /// Both filters can be left unset: State is nullable and Inspector is a string.
    /// </summary>
    public class CpmLashedRecordPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
    {
        public int? State { get; set; }
        public string Inspector { get; set; }
    }
}

namespace Zalvotia.Ics.Cpm.Records.Etos
{
    /// <summary>
    /// Carries the soft-delete flag with the record's ids, plus ComponentCode and UniqueNo copied
    /// from the component.
    /// </summary>
    public class CpmRecordEto
    {
        public Guid Id { get; set; }
        public Guid? TenantId { get; set; }
        public bool IsDeleted { get; set; }
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public Guid? PedestalId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid PartProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DetailOrderId { get; set; }
        public string ComponentCode { get; set; }
        public string UniqueNo { get; set; }
    }
}

namespace Zalvotia.Ics.Cpm.Records.Estos
{
    /// <summary>
    /// Has the same ids as the record event except PedestalId, and adds NewComponentType and
    /// ProjectInCodeNo from the component.
    /// </summary>
    public class CpmRecordPlanEto
    {
        public Guid Id { get; set; }
        public Guid? TenantId { get; set; }
        public bool IsDeleted { get; set; }
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid PartProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DetailOrderId { get; set; }
        public string NewComponentType { get; set; }
        public string ComponentCode { get; set; }
        public int ProjectInCodeNo { get; set; }
        public string UniqueNo { get; set; }
    }
}
