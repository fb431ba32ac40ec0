using System.Runtime.InteropServices;

// ApplicationExtensions.EnableSingleton names its single-instance mutex after this GUID.
[assembly: Guid("42921b95-2d74-47eb-bf3e-ff2636365e66")]
