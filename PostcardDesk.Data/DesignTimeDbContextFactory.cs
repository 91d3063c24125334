/*
 * Gives EF design-time tooling the combined context on a fixed SQLite file, whose relative path
 * resolves against the working directory; args are ignored.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace PostcardDesk.Data;

public class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<PostcardDeskDbContext>
{
    public PostcardDeskDbContext CreateDbContext(string[] args) =>
        new(new DbContextOptionsBuilder<PostcardDeskDbContext>()
            .UseSqlite("Data Source=postcarddesk-designtime.db").Options);
}
