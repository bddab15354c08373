/*
 * Declares an empty attribute type that carries no data or behavior.
 */
using System;

namespace Welnovel.Services
{
    internal class HttpPostAttribute : Attribute { }
}
