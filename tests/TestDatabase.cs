using EvteRel.BL.DAL;
using EvteRel.IBL.DAL.Models.Tables;
using Microsoft.EntityFrameworkCore;

// The tests share one database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvteRel.BL.Tests
{
    internal static class TestDatabase
    {
        /// <summary>
        /// Empties every table, then adds the given entities.
        /// </summary>
        public static void Reset(params object[] rows)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                context.Database.ExecuteSqlRaw("DELETE FROM Synagogues; DELETE FROM Activities; DELETE FROM ActivityTypes; DELETE FROM Times; DELETE FROM Configurations; DELETE FROM Messages; DELETE FROM Updaters_Permissions; DELETE FROM Tasks; DELETE FROM ScheduledMenus;");
                context.AddRange(rows);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Inserts rows with columns that no entity maps; the values are sent as parameters.
        /// </summary>
        public static void Insert(string table, string columns, params object?[][] rows)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                foreach (object?[] values in rows)
                {
                    // Only the test's own table and column names are spliced into the text.
                    string sql = $"INSERT INTO {table} ({columns}) VALUES ({string.Join(", ", values.Select((_, i) => $"{{{i}}}"))})";
                    context.Database.ExecuteSqlRaw(sql, values!);
                }
            }
        }

        /// <summary>
        /// A Times row whose every time and text differs with <paramref name="n"/>.
        /// </summary>
        public static Time Day(DateTime date, int n)
        {
            return new Time
            {
                Date = date.ToString("dd/MM/yyyy"),
                HalotHaShachar = new TimeSpan(4, n, 0),
                Sunrise = new TimeSpan(6, n, 0),
                KeriatShema_Magen = new TimeSpan(8, n, 0),
                KeriatShema_Gra = new TimeSpan(9, n, 0),
                BirkotKeriatShema = new TimeSpan(10, n, 0),
                Sunset = new TimeSpan(17, n, 0),
                TzetHakohavim = new TimeSpan(18, n, 0),
                Motzash = new TimeSpan(19, n, 0),
                HadlakatNerot = new TimeSpan(16, n, 0),
                Tzizit = $"tzizit {n}",
                Hatsot = $"hatsot {n}",
                MinhaGedola = $"minha gedola {n}",
                MinhaKetana = $"minha ketana {n}",
                PlagMinha = $"plag {n}",
                RabenuTam = $"rabenu tam {n}",
            };
        }
    }
}
