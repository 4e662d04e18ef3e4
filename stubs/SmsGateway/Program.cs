// Stand-in for the SMS provider that the service's URL setting names, which can't be had here.
// It listens on http://127.0.0.1:PORT/ (PORT is the first argument), writes one line for each GET
// with the number, template and text that it carried, and answers 200 with a short text. It sends nothing.
using System;
using System.Net;
using System.Text;

static class Program
{
    static void Main(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("SMS gateway stand-in listening on port " + args[0]);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            var query = context.Request.QueryString;
            Console.WriteLine(DateTime.Now + " SMS to " + query["mobile"] + " template " + query["template"] + ": " + query["text"]);
            byte[] answer = Encoding.UTF8.GetBytes("Message accepted");
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
