/*
 * Declares an attribute type with only an empty parameterless constructor.
 */
using System;

namespace DNA.PostBuild
{
    public class PostBuildExecute : Attribute
    {
        public PostBuildExecute()
        {
        }


    }


}
