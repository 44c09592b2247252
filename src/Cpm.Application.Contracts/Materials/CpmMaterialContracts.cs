/*
 * Defines the data shapes for materials, their receipt records and their consumption records, and
 * the event object for a receipt record. A material's output reports InCount, OutCount and Count,
 * but its create and update inputs hold only name, code and model, so no input here sets a
 * quantity. Consumption records reuse the receipt record shapes unchanged, so both carry a
 * material id, a count and an agent.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Cpm.Materials
{
    public interface ICpmMaterialAppService : IApplicationService
    {
    }

    public interface ICpmMaterialRecordAppService : IApplicationService
    {
    }

    public interface ICpmMaterialConsumeRecordAppService : IApplicationService
    {
    }
}

namespace Zalvotia.Ics.Cpm.Materials.Dtos
{
    public class CpmMaterialDto : CreationAuditedEntityDto<Guid>
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string Model { get; set; }
        public int InCount { get; set; }
        public int OutCount { get; set; }
        public int Count { get; set; }
    }

    public class CreateCpmMaterialDto
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string Model { get; set; }
    }

    public class UpdateCpmMaterialDto : CreateCpmMaterialDto
    {
    }

    public class CpmMaterialPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string Model { get; set; }
    }

    public class CpmMaterialRecordDto : CreationAuditedEntityDto<Guid>
    {
        public Guid MaterialId { get; set; }
        public int Count { get; set; }
        public string Agent { get; set; }
        /// <summary>
        /// Display copy of the referenced material's name.
        /// </summary>
        public string MaterialName { get; set; }
    }

    public class CreateCpmMaterialRecordDto
    {
        public Guid MaterialId { get; set; }
        public int Count { get; set; }
        public string Agent { get; set; }
    }

    public class UpdateCpmMaterialRecordDto : CreateCpmMaterialRecordDto
    {
    }

    public class CpmMaterialRecordPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
    {
        public string Agent { get; set; }
        /// <summary>
        /// Nullable, so a request can leave the material filter unset.
        /// </summary>
        public Guid? MaterialId { get; set; }
    }

    /// <summary>
    /// Same fields as a receipt record; only the type tells a consumption from a receipt.
    /// </summary>
    public class CpmMaterialConsumeRecordDto : CpmMaterialRecordDto
    {
    }

    public class CreateCpmMaterialConsumeRecordDto : CreateCpmMaterialRecordDto
    {
    }

    public class UpdateCpmMaterialConsumeRecordDto : CreateCpmMaterialRecordDto
    {
    }

    public class CpmMaterialConsumeRecordPagedAndSortedResultRequestDto : CpmMaterialRecordPagedAndSortedResultRequestDto
    {
    }
}

namespace Zalvotia.Ics.Cpm.Materials.Etos
{
    /// <summary>
    /// IsDeleted carries the record's soft-delete flag alongside its values. MaterialCode and
    /// MaterialName are copies from the material, which the record row does not store.
    /// </summary>
    public class CpmMaterialRecordEto
    {
        public Guid Id { get; set; }
        public Guid? TenantId { get; set; }
        public bool IsDeleted { get; set; }
        public Guid MaterialId { get; set; }
        public int Count { get; set; }
        public string Agent { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
    }
}
