/*
 * Defines the data shapes for orders and order lines, plus their event objects. An order is placed
 * against a project, unit project and part project and numbered by CpmOrderSerialNumber; its
 * output adds the three names for display. An order line belongs to one order by OrderId and
 * carries a count, a type, a volume and a sort key. Update inputs inherit the create inputs, so
 * they carry the same fields.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Cpm.Orders
{
    public interface ICpmOrderAppService : IApplicationService
    {
    }

    public interface ICpmOrderDetailAppService : IApplicationService
    {
    }
}

namespace Zalvotia.Ics.Cpm.Orders.Dtos
{
    public class CpmOrderDto : CreationAuditedEntityDto<Guid>
    {
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid PartProjectId { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// An int serial number, kept apart from the string Code.
        /// </summary>
        public int CpmOrderSerialNumber { get; set; }
        public string ProjectName { get; set; }
        public string UnitProjectName { get; set; }
        public string PartProjectName { get; set; }
    }

    public class CreateCpmOrderDto
    {
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid PartProjectId { get; set; }
        public string Code { get; set; }
        public int CpmOrderSerialNumber { get; set; }
    }

    public class UpdateCpmOrderDto : CreateCpmOrderDto
    {
    }

    public class CpmOrderPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
    {
        public Guid? ProjectId { get; set; }
        public Guid? UnitProjectId { get; set; }
        public Guid? PartProjectId { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// A filter without paging or sorting fields, unlike CpmOrderPagedAndSortedResultRequestDto;
    /// each id is nullable, so it can be left unset.
    /// </summary>
    public class GetAllListFilterDto
    {
        public Guid? ProjectId { get; set; }
        public Guid? UnitProjectId { get; set; }
        public Guid? PartProjectId { get; set; }
    }

    public class CpmOrderDetailDto : CreationAuditedEntityDto<Guid>
    {
        public Guid OrderId { get; set; }
        public string Code { get; set; }
        public int Count { get; set; }
        public string NewComponentType { get; set; }
        public float CubicMeter { get; set; }
        /// <summary>
        /// Sorting holds an int sort key for the line; OrderCode is a display copy of the parent
        /// order's code.
        /// </summary>
        public int Sorting { get; set; }
        public string OrderCode { get; set; }
    }

    public class CreateCpmOrderDetailDto
    {
        public Guid OrderId { get; set; }
        public string Code { get; set; }
        public int Count { get; set; }
        public string NewComponentType { get; set; }
        public float CubicMeter { get; set; }
        public int Sorting { get; set; }
    }

    public class UpdateCpmOrderDetailDto : CreateCpmOrderDetailDto
    {
    }

    public class CpmOrderDetailPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
    {
        public Guid? OrderId { get; set; }
    }
}

namespace Zalvotia.Ics.Cpm.Orders.Etos
{
    /// <summary>
    /// Carries the order's ids, code and serial number with its TenantId, but none of the display
    /// names.
    /// </summary>
    public class CpmOrderEto
    {
        public Guid Id { get; set; }
        public Guid? TenantId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public Guid PartProjectId { get; set; }
        public string Code { get; set; }
        public int CpmOrderSerialNumber { get; set; }
    }

    /// <summary>
    /// Adds OrderCode, a copy of the parent order's code that the line row does not store.
    /// </summary>
    public class CpmOrderDetailEto
    {
        public Guid Id { get; set; }
        public Guid? TenantId { get; set; }
        public Guid OrderId { get; set; }
        public string OrderCode { get; set; }
        public string Code { get; set; }
        public int Count { get; set; }
        public string NewComponentType { get; set; }
        public float CubicMeter { get; set; }
    }
}
