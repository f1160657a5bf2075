# Stand-in for the scanning core of the program (written from its C# callers); see app_pe_dotnet.py.
