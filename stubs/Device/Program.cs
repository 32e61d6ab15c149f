// The device console: launches the app on the Android stand-in and shows its screens as text.
// Usage: dotnet run --project stubs/Device -- --api http://127.0.0.1:PORT [--feed URL] [--data DIR]
using Device;
using Microsoft.Maui;
using Plugin.Firebase.CloudMessaging;

string Option(string name, string fallback) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;

var phone = new Phone();
int shown = 0;
// One reader of the console: a line typed while an alert waits is its answer.
var answers = new System.Collections.Concurrent.BlockingCollection<string>();
bool asking = false;
phone.Ask = (question, buttons) =>
{
    Flush();
    Console.WriteLine(question + (buttons.Length > 0 ? $" [{string.Join("/", buttons)}]" : ""));
    Console.Write("answer> ");
    asking = true;
    return answers.Take();
};

void Flush()
{
    for (; shown < phone.Log.Count; shown++)
        Console.WriteLine(phone.Log[shown]);
}

async Task Perform(Func<Task> command)
{
    var task = command();
    while (!task.IsCompleted)
    {
        if (asking)
        {
            string answer = Console.ReadLine()?.Trim();
            asking = false;
            answers.Add(answer);
        }
        else
            await Task.WhenAny(task, Task.Delay(50));
    }
    await task;
}

string data = Option("--data", Path.Combine(Path.GetTempPath(), "norvatec-device"));
await phone.LaunchAsync(Option("--api", "http://127.0.0.1:5080"), Option("--feed", null), data);
Console.WriteLine("Commands: tap TEXT | type NAME=TEXT | toggle NAME | back | push TITLE|BODY|key=value,... | tap-push TITLE|BODY|key=value,... | quit");

while (true)
{
    Flush();
    Console.WriteLine(await phone.ScreenAsync());
    Console.Write("> ");
    string line = Console.ReadLine();
    if (asking)
    {
        asking = false;
        await Perform(async () =>
        {
            answers.Add(line?.Trim());
            await AndroidScreen.UiThread.Settle();
        });
        continue;
    }
    if (line == null || line.Trim() == "quit")
        break;
    string command = line.Trim().Split(' ')[0];
    string argument = line.Trim().Substring(command.Length).Trim();
    try
    {
        switch (command)
        {
            case "tap":
                await Perform(() => phone.TapAsync(argument));
                break;
            case "type":
                int equals = argument.IndexOf('=');
                await Perform(() => phone.TypeAsync(argument[..equals].Trim(), argument[(equals + 1)..]));
                break;
            case "toggle":
                await Perform(() => phone.ToggleAsync(argument));
                break;
            case "back":
                await Perform(() => phone.BackAsync());
                break;
            case "push":
                await Perform(() => phone.ReceivePushAsync(Push(argument)));
                break;
            case "tap-push":
                await Perform(() => phone.TapPushAsync(Push(argument)));
                break;
            default:
                Console.WriteLine("?");
                break;
        }
    }
    catch (InvalidOperationException e)
    {
        Console.WriteLine(e.Message);
    }
}

static FCMNotification Push(string text)
{
    string[] parts = text.Split('|');
    return new FCMNotification
    {
        Title = parts[0],
        Body = parts.ElementAtOrDefault(1),
        Data = (parts.ElementAtOrDefault(2) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.ElementAtOrDefault(1))
    };
}
