using EvteRel.BL.Repositories;
using EvteRel.IBL.DAL.Repositories;

// Prints a city's synagogues, each with its activities and their start times.
if (args.Length != 1 || !int.TryParse(args[0], out int cityId))
{
    Console.WriteLine("usage: Example <city id>");
    return;
}
ISyanagoguesRepository repository = new SyanagoguesRepository();
foreach (var synagogue in repository.GetSynagogues(cityId))
{
    Console.WriteLine(synagogue.Name);
    foreach (var activity in repository.GetSynagogueActivities(synagogue.Id))
    {
        Console.WriteLine($"  activity {activity.Id} (type {activity.Activity_Type}) at {activity.Start_Time:hh\\:mm}");
    }
}
