/*
 * Registers the AutoMapper maps that turn the project's entities into DTOs and Etos, and DTOs back
 * into entities. Each read map copies members that match by name. It explicitly ignores display
 * fields such as project names, order codes and component dimensions. Those fields stay at their
 * default after mapping, so the caller has to fill them. Each create or update map goes from a DTO
 * onto an entity and is checked against the DTO's members rather than the entity's.
 */
using AutoMapper;
using Zalvotia.Ics.Cpm.Materials;
using Zalvotia.Ics.Cpm.Materials.Dtos;
using Zalvotia.Ics.Cpm.Materials.Etos;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.InventoryManagement.Dtos;
using Zalvotia.Ics.Cpm.InventoryManagement.Etos;
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.DropBarges.Dtos;
using Zalvotia.Ics.Cpm.DropBarges.Etos;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Orders.Dtos;
using Zalvotia.Ics.Cpm.Orders.Etos;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Records.Dtos;
using Zalvotia.Ics.Cpm.Records.Etos;
using Zalvotia.Ics.Cpm.Records.Estos;

namespace Zalvotia.Ics.Cpm;

public class CpmApplicationAutoMapperProfile : Profile
{
    /// <summary>
    /// The constructor only registers maps. Nothing is copied until a mapper built from this
    /// profile maps an object.
    /// </summary>
    public CpmApplicationAutoMapperProfile()
    {
        // Ignore blocks any copy to these members, even from an entity member of the same name.
        // For example, after mapping an order, ProjectName keeps its default until the caller sets
        // it.
        CreateMap<CpmOrder, CpmOrderDto>()
            .ForMember(x => x.ProjectName, opt => opt.Ignore())
            .ForMember(x => x.UnitProjectName, opt => opt.Ignore())
            .ForMember(x => x.PartProjectName, opt => opt.Ignore());
        // There are no Ignore calls here, so every member of the order Eto must be filled by
        // AutoMapper's name matching from the order.
        CreateMap<CpmOrder, CpmOrderEto>();

        // With MemberList.Source, configuration validation checks that each DTO member reaches an
        // entity member. Entity members the DTO lacks are not reported. When mapping onto an
        // existing entity, those members keep their current values.
        CreateMap<CreateCpmOrderDto, CpmOrder>(MemberList.Source);
        CreateMap<UpdateCpmOrderDto, CpmOrder>(MemberList.Source);

        // OrderCode is ignored in both the detail DTO and the detail Eto. Neither map takes it
        // from the detail entity.
        CreateMap<CpmOrderDetail, CpmOrderDetailDto>()
            .ForMember(x => x.OrderCode, opt => opt.Ignore());
        CreateMap<CpmOrderDetail, CpmOrderDetailEto>()
            .ForMember(x => x.OrderCode, opt => opt.Ignore());

        CreateMap<CreateCpmOrderDetailDto, CpmOrderDetail>(MemberList.Source);
        CreateMap<UpdateCpmOrderDetailDto, CpmOrderDetail>(MemberList.Source);

        // This is the longest read-side ignore list. Project names, order codes, the component's
        // size, volume, concrete, feature and sling data, and its type, state and numbers all stay
        // at their defaults after mapping.
        CreateMap<CpmRecord, CpmRecordDto>()
            .ForMember(x => x.ProjectName, opt => opt.Ignore())
            .ForMember(x => x.UnitProjectName, opt => opt.Ignore())
            .ForMember(x => x.PartProjectName, opt => opt.Ignore())
            .ForMember(x => x.OrderCode, opt => opt.Ignore())
            .ForMember(x => x.DetailOrderCode, opt => opt.Ignore())
            .ForMember(x => x.Size, opt => opt.Ignore())
            .ForMember(x => x.CubicMeter, opt => opt.Ignore())
            .ForMember(x => x.Concrete, opt => opt.Ignore())
            .ForMember(x => x.Feature, opt => opt.Ignore())
            .ForMember(x => x.Sling, opt => opt.Ignore())
            .ForMember(x => x.NewComponentType, opt => opt.Ignore())
            .ForMember(x => x.ProjectInCodeNo, opt => opt.Ignore())
            .ForMember(x => x.CpmComponentState, opt => opt.Ignore())
            .ForMember(x => x.UniqueNo, opt => opt.Ignore());
        // The Eto ignores only ComponentCode and UniqueNo. Every other Eto member comes from the
        // record by name.
        CreateMap<CpmRecord, CpmRecordEto>()
            .ForMember(x => x.ComponentCode, opt => opt.Ignore())
            .ForMember(x => x.UniqueNo, opt => opt.Ignore());

        CreateMap<CreateCpmRecordDto, CpmRecord>(MemberList.Source);
        CreateMap<UpdateCpmRecordDto, CpmRecord>(MemberList.Source);

        // This uses the record DTO's ignore set minus PartProjectName and OrderCode. A display
        // field added to both DTOs needs an Ignore in both maps.
        CreateMap<CpmDropBargeBill, CpmDropBargeBillDto>()
            .ForMember(x => x.ProjectName, opt => opt.Ignore())
            .ForMember(x => x.UnitProjectName, opt => opt.Ignore())
            .ForMember(x => x.DetailOrderCode, opt => opt.Ignore())
            .ForMember(x => x.Size, opt => opt.Ignore())
            .ForMember(x => x.CubicMeter, opt => opt.Ignore())
            .ForMember(x => x.Concrete, opt => opt.Ignore())
            .ForMember(x => x.Feature, opt => opt.Ignore())
            .ForMember(x => x.Sling, opt => opt.Ignore())
            .ForMember(x => x.NewComponentType, opt => opt.Ignore())
            .ForMember(x => x.ProjectInCodeNo, opt => opt.Ignore())
            .ForMember(x => x.CpmComponentState, opt => opt.Ignore())
            .ForMember(x => x.UniqueNo, opt => opt.Ignore());
        // This is the same Eto ignore set as the goods entry Eto further down, plus StorageId.
        CreateMap<CpmDropBargeBill, CpmDropBargeBillEto>()
            .ForMember(x => x.CpmComponentCode, opt => opt.Ignore())
            .ForMember(x => x.CpmComponentTypeCode, opt => opt.Ignore())
            .ForMember(x => x.NewComponentType, opt => opt.Ignore())
            .ForMember(x => x.ProjectInCodeNo, opt => opt.Ignore())
            .ForMember(x => x.StorageId, opt => opt.Ignore());

        CreateMap<CreateCpmDropBargeBillDto, CpmDropBargeBill>(MemberList.Source);
        CreateMap<UpdateCpmDropBargeBillDto, CpmDropBargeBill>(MemberList.Source);

        // Only a DTO map is registered for drop barge details. BillCode, RecordCode and
        // ComponentTypeCode are left for the caller.
        CreateMap<CpmDropBargeDetail, CpmDropBargeDetailDto>()
            .ForMember(x => x.BillCode, opt => opt.Ignore())
            .ForMember(x => x.RecordCode, opt => opt.Ignore())
            .ForMember(x => x.ComponentTypeCode, opt => opt.Ignore());

        CreateMap<CreateCpmDropBargeDetailDto, CpmDropBargeDetail>(MemberList.Source);
        CreateMap<UpdateCpmDropBargeDetailDto, CpmDropBargeDetail>(MemberList.Source);

        // There are no ignores, so every material DTO member is filled from the material by name.
        CreateMap<CpmMaterial, CpmMaterialDto>();

        CreateMap<CreateCpmMaterialDto, CpmMaterial>(MemberList.Source);
        CreateMap<UpdateCpmMaterialDto, CpmMaterial>(MemberList.Source);

        // MaterialName is not on the material record. The Eto map below also leaves MaterialCode
        // unset.
        CreateMap<CpmMaterialRecord, CpmMaterialRecordDto>()
            .ForMember(x => x.MaterialName, opt => opt.Ignore());
        CreateMap<CpmMaterialRecord, CpmMaterialRecordEto>()
            .ForMember(x => x.MaterialCode, opt => opt.Ignore())
            .ForMember(x => x.MaterialName, opt => opt.Ignore());

        CreateMap<CreateCpmMaterialRecordDto, CpmMaterialRecord>(MemberList.Source);
        CreateMap<UpdateCpmMaterialRecordDto, CpmMaterialRecord>(MemberList.Source);

        // Consume records get a DTO map and create/update maps, but no Eto map.
        CreateMap<CpmMaterialConsumeRecord, CpmMaterialConsumeRecordDto>()
            .ForMember(x => x.MaterialName, opt => opt.Ignore());

        CreateMap<CreateCpmMaterialConsumeRecordDto, CpmMaterialConsumeRecord>(MemberList.Source);
        CreateMap<UpdateCpmMaterialConsumeRecordDto, CpmMaterialConsumeRecord>(MemberList.Source);

        // This ignore list holds the record DTO's display fields plus the serial numbers and
        // product name that the plan list fills. A display field added to one should be reviewed
        // for the other.
        CreateMap<CpmRecordPlan, CpmRecordPlanDto>()
            .ForMember(x => x.ProjectName, opt => opt.Ignore())
            .ForMember(x => x.UnitProjectName, opt => opt.Ignore())
            .ForMember(x => x.PartProjectName, opt => opt.Ignore())
            .ForMember(x => x.OrderCode, opt => opt.Ignore())
            .ForMember(x => x.DetailOrderCode, opt => opt.Ignore())
            .ForMember(x => x.Size, opt => opt.Ignore())
            .ForMember(x => x.CubicMeter, opt => opt.Ignore())
            .ForMember(x => x.Concrete, opt => opt.Ignore())
            .ForMember(x => x.Feature, opt => opt.Ignore())
            .ForMember(x => x.Sling, opt => opt.Ignore())
            .ForMember(x => x.NewComponentType, opt => opt.Ignore())
            .ForMember(x => x.ProjectInCodeNo, opt => opt.Ignore())
            .ForMember(x => x.CpmComponentState, opt => opt.Ignore())
            .ForMember(x => x.UniqueNo, opt => opt.Ignore())
            .ForMember(x => x.CpmCheckItemSerialNumber, opt => opt.Ignore())
            .ForMember(x => x.CpmOrderSerialNumber, opt => opt.Ignore())
            .ForMember(x => x.CpmOrderDetailSerialNumber, opt => opt.Ignore())
            .ForMember(x => x.Name, opt => opt.Ignore());
        // The plan Eto ignores four members, all of which the record Eto either ignores or does
        // not list. UniqueNo and ComponentCode are ignored in both.
        CreateMap<CpmRecordPlan, CpmRecordPlanEto>()
            .ForMember(x => x.NewComponentType, opt => opt.Ignore())
            .ForMember(x => x.ComponentCode, opt => opt.Ignore())
            .ForMember(x => x.ProjectInCodeNo, opt => opt.Ignore())
            .ForMember(x => x.UniqueNo, opt => opt.Ignore());

        CreateMap<CreateCpmRecordPlanDto, CpmRecordPlan>(MemberList.Source);
        CreateMap<UpdateCpmRecordPlanDto, CpmRecordPlan>(MemberList.Source);

        // For lashed records, only the two project names and RecordCode are left for the caller.
        CreateMap<CpmLashedRecord, CpmLashedRecordDto>()
            .ForMember(x => x.ProjectName, opt => opt.Ignore())
            .ForMember(x => x.UnitProjectName, opt => opt.Ignore())
            .ForMember(x => x.RecordCode, opt => opt.Ignore());

        CreateMap<CreateCpmLashedRecordDto, CpmLashedRecord>(MemberList.Source);
        CreateMap<UpdateCpmLashedRecordDto, CpmLashedRecord>(MemberList.Source);

        // The component DTO ignores the dimension fields that other DTOs also take from the
        // component, plus ProjectName.
        CreateMap<CpmComponent, CpmComponentDto>()
            .ForMember(x => x.Size, opt => opt.Ignore())
            .ForMember(x => x.CubicMeter, opt => opt.Ignore())
            .ForMember(x => x.Concrete, opt => opt.Ignore())
            .ForMember(x => x.Feature, opt => opt.Ignore())
            .ForMember(x => x.Sling, opt => opt.Ignore())
            .ForMember(x => x.ProjectName, opt => opt.Ignore());

        // One DTO type serves both creating and updating a component, unlike the separate create
        // and update DTOs used elsewhere.
        CreateMap<CreateUpdateCpmComponentDto, CpmComponent>(MemberList.Source);

        // There are no ignores here. The matching create and update maps are registered at the end
        // of the constructor.
        CreateMap<CpmNewComponentType, CpmNewComponentTypeDto>();

        // This is the drop barge bill DTO's ignore set plus PrefabricationYardStorageName.
        CreateMap<CpmGodownEntry, CpmGodownEntryDto>()
            .ForMember(x => x.PrefabricationYardStorageName, opt => opt.Ignore())
            .ForMember(x => x.ProjectName, opt => opt.Ignore())
            .ForMember(x => x.UnitProjectName, opt => opt.Ignore())
            .ForMember(x => x.DetailOrderCode, opt => opt.Ignore())
            .ForMember(x => x.Size, opt => opt.Ignore())
            .ForMember(x => x.CubicMeter, opt => opt.Ignore())
            .ForMember(x => x.Concrete, opt => opt.Ignore())
            .ForMember(x => x.Feature, opt => opt.Ignore())
            .ForMember(x => x.Sling, opt => opt.Ignore())
            .ForMember(x => x.NewComponentType, opt => opt.Ignore())
            .ForMember(x => x.ProjectInCodeNo, opt => opt.Ignore())
            .ForMember(x => x.CpmComponentState, opt => opt.Ignore())
            .ForMember(x => x.UniqueNo, opt => opt.Ignore());
        // This matches the drop barge bill Eto's ignore set without StorageId, so StorageId is
        // copied by name here.
        CreateMap<CpmGodownEntry, CpmGodownEntryEto>()
            .ForMember(x => x.CpmComponentCode, opt => opt.Ignore())
            .ForMember(x => x.CpmComponentTypeCode, opt => opt.Ignore())
            .ForMember(x => x.NewComponentType, opt => opt.Ignore())
            .ForMember(x => x.ProjectInCodeNo, opt => opt.Ignore());

        CreateMap<CreateCpmGodownEntryDto, CpmGodownEntry>(MemberList.Source);
        CreateMap<UpdateCpmGodownEntryDto, CpmGodownEntry>(MemberList.Source);

        // Goods entry details map fully by name in both directions. A single DTO serves both
        // create and update.
        CreateMap<CpmGodownEntryDetail, CpmGodownEntryDetailDto>();
        CreateMap<CreateUpdateCpmGodownEntryDetailDto, CpmGodownEntryDetail>(MemberList.Source);

        // These follow the same Source-checked pattern as the other create and update maps.
        CreateMap<CreateCpmNewComponentTypeDto, CpmNewComponentType>(MemberList.Source);
        CreateMap<UpdateCpmNewComponentTypeDto, CpmNewComponentType>(MemberList.Source);
    }
}
