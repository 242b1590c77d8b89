/*
 * Declares a data-free marker attribute that can be placed only on methods.
 */
using System;

namespace WelroMex
{
    [AttributeUsage(System.AttributeTargets.Method)]
    public class SkipLicenseAttribute : Attribute
    {
    }
}
