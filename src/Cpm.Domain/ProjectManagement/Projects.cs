using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.ProjectManagement.Projects;

// Entities of the project management module that this module reads; its rows are seeded by the host.

public class ProjectInfo : AggregateRoot<Guid>
{
    public string Name { get; set; }
}

public class UnitProject : AggregateRoot<Guid>
{
    public string Name { get; set; }
}

public class PartProject : AggregateRoot<Guid>
{
    public string Name { get; set; }
}

public interface IProjectInfoRepository : IRepository<ProjectInfo, Guid>
{
}

public interface IUnitProjectRepository : IRepository<UnitProject, Guid>
{
}

public interface IPartProjectRepository : IRepository<PartProject, Guid>
{
}
