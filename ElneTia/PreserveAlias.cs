// sqlite-net also has a public SQLite.PreserveAttribute; the entities' [Preserve] is the project's (files
// that import inside their namespace alias it there too).
global using PreserveAttribute = ElneTia.Interfaces.Attributes.PreserveAttribute;
