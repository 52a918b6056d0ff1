/*
 * Produces a full-window HTML page that embeds a YouTube player for the given video id, plus a
 * script that stops the player. The iframe has the class youtube-video and its URL sets
 * enablejsapi=1, which lets StopVideoJs post a stopVideo command to the player in the first
 * element of that class.
 */
namespace ElneTia.Client.Utilities
{
    public static class VideoHelper
    {
        public static string GetEmbeddedYouTubePlayer(string youtubeVideoId)
        {
            return @"<html style='margin: 0; padding: 0; overflow:hidden;'>
                        <head>
                            <style>html, body, iframe { background-color: black; height: 100%; width: 100%; margin: 0; padding: 0; } </style>
                        </head>
                        <body>
                            <iframe class='youtube-video' width='100%' height='100%' src='https://www.youtube.com/embed/" + youtubeVideoId + @"?wmode=opaque&rel=0&autohide=1&showinfo=0&wmode=transparent&modestbranding=1&fs=0&enablejsapi=1' frameborder='0'>
                            </iframe>
                        </body>
                       </html>";
        }

        public static string StopVideoJs
        {
            get { return "document.getElementsByClassName('youtube-video')[0].contentWindow.postMessage('{\"event\":\"command\",\"func\":\"' + 'stopVideo' + '\",\"args\":\"\"}', '*');"; }
        }
    }
}
