// Placeholder: the phone stand-in is being written.
System.Console.WriteLine("PhoneHost");
