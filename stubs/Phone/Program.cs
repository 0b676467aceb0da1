// Stand-in for the phone: the program a person uses. It prints each new screen and reads one command a line from
// standard input until quit or the end of input.
using System;

namespace Phone
{
    public static class Program
    {
        public static void Main()
        {
            PhoneScreen phone = new PhoneScreen();
            phone.Output += text => Console.WriteLine(text + "\n");
            Console.WriteLine(PhoneScreen.Commands + "\n");
            phone.Start();
            string line;
            while (phone.IsRunning && (line = Console.ReadLine()) != null)
            {
                string answer = phone.Run(line);
                if (answer != "")
                {
                    Console.WriteLine(answer + "\n");
                }
            }
            phone.Stop();
        }
    }
}
