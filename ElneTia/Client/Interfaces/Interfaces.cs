/*
 * Small client types: a workout paired with a modifier and the name of its root workout, an
 * exception that carries an HTTP status and reason, and a holder for content together with its
 * status code.
 */
using System.Net;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    public class WorkoutVariant
    {
        public WorkoutVariant(Workout entity, int modifier, string nameOfRootWorkout)
        {
            Entity = entity;
            Modifier = modifier;
            NameOfRootWorkout = nameOfRootWorkout;
        }

        public Workout Entity { get; }
        public int Modifier { get; }
        public string NameOfRootWorkout { get; }
    }

    public class HttpException : System.Exception
    {
        /// <summary>
        /// The message combines the enum name, the numeric code and the reason, for example
        /// "NotFound (404) - reason".
        /// </summary>
        public HttpException(HttpStatusCode statusCode, string reasonPhrase)
            : base(string.Format("{0} ({1}) - {2}", statusCode, (int)statusCode, reasonPhrase))
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        public string ReasonPhrase { get; private set; }

        public HttpStatusCode StatusCode { get; private set; }
    }

    public class HttpContentResult<TContent>
    {
        public TContent Content { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
