/*
 * Defines the data shapes for components, godown entries and their detail lines, and component
 * types, plus the event object for a godown entry. Entry outputs reuse the shared display base,
 * while component outputs carry the same display fields inline. An entry's create input fixes its
 * component, project and order links. Its update input carries only the time and the storage, so
 * an entry can be moved to another storage but not tied to another component. List inputs add
 * optional filters to ABP's paging and sorting.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.Cpm.Enums;

namespace Zalvotia.Ics.Cpm.InventoryManagement
{
    public interface ICpmGodownEntryAppService : IApplicationService
    {
    }

    public interface ICpmGodownEntryDetailAppService : IApplicationService
    {
    }

    public interface ICpmNewComponentTypeAppService : IApplicationService
    {
    }
}

namespace Zalvotia.Ics.Cpm.InventoryManagement.Dtos
{
    /// <summary>
    /// Display fields of the component, its order line and project that the record, plan,
    /// godown entry and drop-barge bill outputs carry; the mapper leaves them for the services.
    /// </summary>
    public abstract class CpmComponentDisplayDto : CreationAuditedEntityDto<Guid>
    {
        public string ProjectName { get; set; }
        public string UnitProjectName { get; set; }
        public string DetailOrderCode { get; set; }
        public string Size { get; set; }
        /// <summary>
        /// Single-precision volume, so a value such as 0.1 is held only approximately.
        /// </summary>
        public float CubicMeter { get; set; }
        public string Concrete { get; set; }
        public string Feature { get; set; }
        public string Sling { get; set; }
        public string NewComponentType { get; set; }
        public int ProjectInCodeNo { get; set; }
        /// <summary>
        /// Several enum names alias one value, so Produced, UnInvestigated and OnProduction all
        /// arrive here as 2.
        /// </summary>
        public CpmComponentState CpmComponentState { get; set; }
        public string UniqueNo { get; set; }
    }

    /// <summary>
    /// Carries the display fields directly rather than through CpmComponentDisplayDto, and adds the
    /// part project, order and order-line ids.
    /// </summary>
    public class CpmComponentDto : CreationAuditedEntityDto<Guid>
    {
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid PartProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid OrderDetailId { get; set; }
        public string Code { get; set; }
        public string UniqueNo { get; set; }
        public int ProjectInCodeNo { get; set; }
        public string NewComponentType { get; set; }
        public CpmComponentState CpmComponentState { get; set; }
        public string ProjectName { get; set; }
        public string Size { get; set; }
        public float CubicMeter { get; set; }
        public string Concrete { get; set; }
        public string Feature { get; set; }
        public string Sling { get; set; }
    }

    /// <summary>
    /// Holds only the order line, code and type; the project, unit project, part project and order
    /// ids of CpmComponentDto are not part of this input.
    /// </summary>
    public class CreateUpdateCpmComponentDto
    {
        public Guid OrderDetailId { get; set; }
        public string Code { get; set; }
        public string NewComponentType { get; set; }
    }

    public class CpmGodownEntryDto : CpmComponentDisplayDto
    {
        public string Code { get; set; }
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public Guid PrefabricationYardStorageId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DetailOrderId { get; set; }
        /// <summary>
        /// Display name of the storage that PrefabricationYardStorageId points to.
        /// </summary>
        public string PrefabricationYardStorageName { get; set; }
    }

    public class CreateCpmGodownEntryDto
    {
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public Guid PrefabricationYardStorageId { get; set; }
        public string Code { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DetailOrderId { get; set; }
    }

    /// <summary>
    /// Time and storage are the only fields carried, so moving an entry to another storage goes
    /// through this DTO.
    /// </summary>
    public class UpdateCpmGodownEntryDto
    {
        public DateTime RecordTime { get; set; }
        public Guid PrefabricationYardStorageId { get; set; }
    }

    public class CpmGodownEntryGetListInput : PagedAndSortedResultRequestDto
    {
        public Guid? ProjectId { get; set; }
        public Guid? UnitProjectId { get; set; }
        public Guid? OrderId { get; set; }
    }

    /// <summary>
    /// Unlike the drop-barge detail, both links here are required Guids.
    /// </summary>
    public class CpmGodownEntryDetailDto : CreationAuditedEntityDto<Guid>
    {
        public Guid BillId { get; set; }
        public Guid CpmComponentId { get; set; }
    }

    public class CreateUpdateCpmGodownEntryDetailDto
    {
        public Guid BillId { get; set; }
        public Guid CpmComponentId { get; set; }
    }

    public class CpmGodownEntryDetailGetListInput : PagedAndSortedResultRequestDto
    {
        /// <summary>
        /// Both filters are nullable, so either can be left unset.
        /// </summary>
        public Guid? BillId { get; set; }
        public Guid? CpmComponentId { get; set; }
    }

    public class CpmNewComponentTypeDto : CreationAuditedEntityDto<Guid>
    {
        public string Text { get; set; }
        public string Code { get; set; }
    }

    public class CreateCpmNewComponentTypeDto
    {
        public string Text { get; set; }
        public string Code { get; set; }
    }

    public class UpdateCpmNewComponentTypeDto : CreateCpmNewComponentTypeDto
    {
    }

    public class CpmNewComponentTypeGetListInput : PagedAndSortedResultRequestDto
    {
        /// <summary>
        /// Both filters are strings, so either can be left null.
        /// </summary>
        public string Text { get; set; }
        public string Code { get; set; }
    }
}

namespace Zalvotia.Ics.Cpm.InventoryManagement.Etos
{
    /// <summary>
    /// Carries the entry's ids plus the component's code, type code, NewComponentType and
    /// ProjectInCodeNo, which the entry row does not store. Unlike the drop-barge bill event, its
    /// storage id is required.
    /// </summary>
    public class CpmGodownEntryEto
    {
        public Guid Id { get; set; }
        public Guid? TenantId { get; set; }
        public string Code { get; set; }
        public Guid CpmComponentId { get; set; }
        public DateTime RecordTime { get; set; }
        public Guid PrefabricationYardStorageId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid DetailOrderId { get; set; }
        public string CpmComponentCode { get; set; }
        public string CpmComponentTypeCode { get; set; }
        public string NewComponentType { get; set; }
        public int ProjectInCodeNo { get; set; }
    }
}
