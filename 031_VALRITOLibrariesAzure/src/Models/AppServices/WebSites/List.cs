/*
 * Declares an empty generic class with two type parameters and no members.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.WebSites;

public class List<T1, T2> { }
