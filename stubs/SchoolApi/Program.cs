// Placeholder: the SchoolApi stand-in is being written.
System.Console.WriteLine("SchoolApi");
