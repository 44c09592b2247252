using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

// Entities of the prefabrication yard module that this module reads; its rows are seeded by the host.

namespace Zalvotia.Ics.PrefabricationYard.Infos
{
    public class PrefabricationYardInfo : AggregateRoot<Guid>
    {
        public string Name { get; set; }
    }

    public interface IPrefabricationYardInfoRepository : IRepository<PrefabricationYardInfo, Guid>
    {
    }
}

namespace Zalvotia.Ics.PrefabricationYard.Storages
{
    /// <summary>A storage place within a yard.</summary>
    public class PrefabricationYardStorage : AggregateRoot<Guid>
    {
        public Guid YardId { get; set; }
        public string Name { get; set; }
    }

    public interface IPrefabricationYardStorageRepository : IRepository<PrefabricationYardStorage, Guid>
    {
    }
}

namespace Zalvotia.Ics.PrefabricationYard.Pedestals
{
    /// <summary>A casting bed and the component on it, if any.</summary>
    public class PrefabricationYardPedestal : AggregateRoot<Guid>
    {
        public Guid? ComponentId { get; set; }
        public string ComponentCode { get; set; }
    }

    public interface IPrefabricationYardPedestalRepository : IRepository<PrefabricationYardPedestal, Guid>
    {
    }
}
