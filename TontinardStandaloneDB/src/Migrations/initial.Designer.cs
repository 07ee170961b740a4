#pragma warning disable
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using TontinardStandaloneDB.CustomDbContext;

namespace TontinardStandaloneDB.Migrations
{
    [DbContext(typeof(TontinardSQLiteDBContext))]
    [Migration("20210325154321_initial")]
    public partial class initial : Migration
    {
    }
}
#pragma warning restore
