// Does the front office's part: loads the plugin, waits for Enter or the end of input, unloads it.
using (new Plugin.EntryPoint())
{
	System.Console.ReadLine();
}
