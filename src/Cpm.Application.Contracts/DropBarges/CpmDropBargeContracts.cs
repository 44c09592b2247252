/*
 * Defines the data shapes for drop-barge bills and their detail lines: what clients send to
 * create, update and page them, what they get back, and the event object published for a bill. A
 * bill's output reuses the shared component display fields. A bill's create input fixes its
 * component, project and order links, while its update input carries only RecordTime. Detail lines
 * link a bill to a record through two optional ids.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.Cpm.InventoryManagement.Dtos;

namespace Zalvotia.Ics.Cpm.DropBarges
{
    public interface ICpmDropBargeBillAppService : IApplicationService
    {
    }

    public interface ICpmDropBargeDetailAppService : IApplicationService
    {
    }
}

namespace Zalvotia.Ics.Cpm.DropBarges.Dtos
{
    public class CpmDropBargeBillDto : CpmComponentDisplayDto
    {
        public string Code { get; set; }
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DetailOrderId { get; set; }
        /// <summary>
        /// CpmComponentCode, ComponentTypeId and DetailOrderQuantity match the bill entity's fields
        /// that are filled from the component and order line when bills are listed, not stored.
        /// </summary>
        public string CpmComponentCode { get; set; }
        public Guid? ComponentTypeId { get; set; }
        public int DetailOrderQuantity { get; set; }
    }

    public class CreateCpmDropBargeBillDto
    {
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public string Code { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DetailOrderId { get; set; }
    }

    /// <summary>
    /// Only the time can change after creation; the component, project and order ids are set
    /// through the create DTO alone.
    /// </summary>
    public class UpdateCpmDropBargeBillDto
    {
        public DateTime RecordTime { get; set; }
    }

    public class CpmDropBargeBillPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
    {
        /// <summary>
        /// Each filter is nullable, so a request can leave it unset.
        /// </summary>
        public Guid? ProjectId { get; set; }
        public Guid? UnitProjectId { get; set; }
        public Guid? OrderId { get; set; }
    }

    public class CpmDropBargeDetailDto : CreationAuditedEntityDto<Guid>
    {
        /// <summary>
        /// Both links are nullable, so a detail line may name only a bill or only a record.
        /// </summary>
        public Guid? BillId { get; set; }
        public Guid? RecordId { get; set; }
        public string BillCode { get; set; }
        public string RecordCode { get; set; }
        public string ComponentTypeCode { get; set; }
    }

    public class CreateCpmDropBargeDetailDto
    {
        public Guid? BillId { get; set; }
        public Guid? RecordId { get; set; }
    }

    public class UpdateCpmDropBargeDetailDto : CreateCpmDropBargeDetailDto
    {
    }

    public class CpmDropBargeDetailPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
    {
        public Guid? BillId { get; set; }
    }
}

namespace Zalvotia.Ics.Cpm.DropBarges.Etos
{
    /// <summary>
    /// Adds the component's code, type code, NewComponentType and ProjectInCodeNo and an optional
    /// StorageId to the bill's own ids, values the bill row does not store.
    /// </summary>
    public class CpmDropBargeBillEto
    {
        public Guid Id { get; set; }
        public Guid? TenantId { get; set; }
        public string Code { get; set; }
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid DetailOrderId { get; set; }
        public string CpmComponentCode { get; set; }
        public string CpmComponentTypeCode { get; set; }
        public string NewComponentType { get; set; }
        public int ProjectInCodeNo { get; set; }
        public Guid? StorageId { get; set; }
    }
}
