using System.Reflection;
using System.Runtime.InteropServices;
//
// 有关程序集的一般信息由以下
// 控制。更改这些特性值可修改
// 与程序集关联的信息。
[assembly: AssemblyTitle("com.garberex.datacomm.remoting")]
[assembly: AssemblyDescription("garberex datacomm dynamic remoting")]
[assembly: AssemblyConfiguration("")]
// 将 ComVisible 设置为 false 使此程序集中的类型
// 对 COM 组件不可见。如果需要从 COM 访问此程序集中的类型
// 请将此类型的 ComVisible 特性设置为 true。
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.6.12.1008")]
[assembly: AssemblyFileVersion("1.6.12.1008")]
