/*
 * Finds a project file by name, asks the user to confirm it, then searches the sibling project
 * folders for projects whose .csproj references it. Each dependent project with a README.md gets a
 * new minor-version entry at the top of its "What's new" list. The search then repeats with that
 * dependent as the target, so projects depending on it are bumped as well. A shared list of
 * rewritten README files keeps a file from being bumped twice in one run, and a captured flag
 * reports when no dependents turned up.
 */
using brirelio;
using brirelio.Next.IO;
using brirelio.Next;
using System.Linq;
using System.Collections.Generic;

internal class Program
{
    private static void Main(string[] args)
    {
        var projName = args.Length==0 ? System.Environment.CurrentDirectory.AsDirectoryInfo().Name.RemoveLast(".csproj"): args[0].RemoveLast(".csproj");
        // Names starting with "src\" or "src/" lose those four characters, so "src\Foo" or
        // "src/Foo" becomes "Foo".
        if (projName.StartsWith(@"src\")||projName.StartsWith("src/"))projName = projName[4..];
        // Candidates are tried in order: the current folder, a subfolder named after the project,
        // then the same under src.
        var targetCsprojFullNames =new[] { $"{projName}.csproj", $@"{projName}\{projName}.csproj",$@"src\{projName}\{projName}.csproj"};
        var missingCsprojFullNames = new List<string>();
        System.IO.FileInfo targetCsprojFileInfo=null;
        bool foundCsproj = false;
        foreach ( var targetCsprojFullName in targetCsprojFullNames)
        {
            targetCsprojFileInfo = targetCsprojFullName.AsFileInfo();
            if (targetCsprojFileInfo.Exists)
            {
                // The first existing candidate ends the search: "y", "Y" or an empty answer
                // accepts it, and any other answer exits without trying the remaining candidates.
                var r = ConsoleHelper.ReadLine($"[Readme Update] Update dependences projects of [{targetCsprojFullName}] (Y/n)?")?.ToLower();
                if (r=="y"||r=="")
                {
                    foundCsproj = true;
                    break;
                }
                else
                {
                    return;
                }
            }
            // Reached only for candidates that do not exist, so the list holds every path tried
            // when nothing was found.
            missingCsprojFullNames.Add(targetCsprojFileInfo.FullName);

        }
        if (!foundCsproj)
        {
            foreach ( var csproj in missingCsprojFullNames)
        {
                System.Console.WriteLine($"[Readme Update] [{csproj}] not found!");
        }
            return;
        }
        // Dependents are looked for among the directories beside the project's folder, that is,
        // the children of its parent.
        var siblingProjDirs = targetCsprojFileInfo.Directory?.Parent?.EnumerateDirectories();
        if (siblingProjDirs==null)
        {
            System.Console.WriteLine($@"[Readme Update] [{targetCsprojFileInfo}\..] not found!");
            return;
        }
        var updatedReadmeFiles = new List<System.IO.FileInfo>();
        // Set inside UpdateProj through the closure, so it has to be declared before the call
        // below.
        var hasdep = false;
        UpdateProj(targetCsprojFileInfo, siblingProjDirs,updatedReadmeFiles);
        if (!hasdep)
        {
            brirelio.Next.ConsoleHelper.WriteLineInColor($"[Readme Update] No projects depends on [{targetCsprojFileInfo.Name}]",System.ConsoleColor.Green);
        }

        // A match is a case-insensitive substring test on ProjectReference lines. A reference
        // whose text merely contains this project's file name also counts as a dependency.
        void UpdateProj( System.IO.FileInfo proj, IEnumerable<System.IO.DirectoryInfo> projDirs, List<System.IO.FileInfo> updatedReadmeFiles)
        {
            foreach (var projDir in projDirs)
            {
                if (projDir.FullName.Equals(proj.DirectoryName)) continue;
                var csproj = projDir.EnumerateFiles("*.csproj").FirstOrDefault();
                if (csproj == null) continue;
                if (csproj.ReadLines().Any(l => l.Item1.Contains("<ProjectReference Include=") && l.Item1.ToLower().Contains(proj.Name.ToLower())))
                {
                    hasdep = true;
                    brirelio.Next.ConsoleHelper.WriteLineInColor($"[Readme Update] [{csproj.Name}] depends on [{proj.Name}]", System.ConsoleColor.Green);
                    var readmeFile = projDir.EnumerateFiles("README.md").FirstOrDefault();
                    // A dependent without README.md is reported, but its own dependents are not
                    // searched.
                    if (readmeFile == null) continue;
                    UpdateReadme(readmeFile);
                    UpdateProj(csproj, projDirs,updatedReadmeFiles);
                }
            }
        }

        void UpdateReadme(System.IO.FileInfo readmeFile)
        {
            // Files are compared by full path.
            if (updatedReadmeFiles.Exists(k => k.FullName == readmeFile.FullName))
        {
                brirelio.Next.ConsoleHelper.WriteLineInColor(readmeFile.FullName + " Already updated!", System.ConsoleColor.Red);
                return;
            }
            var lastLines = new List<string>();
            bool isWhatsNewSection = false;
            string whatsNewSectionFlag = "What's new";
            bool isNumberUpdated = false;
            foreach (var line in readmeFile.ReadLines())
            {
                var txt = line.Item1;
                if (isNumberUpdated == false)
                {
                    if (txt.Contains(whatsNewSectionFlag)) isWhatsNewSection = true;
                    if (isWhatsNewSection)
                    {
                        // The first "- x.y..." line after the "What's new" heading counts as the
                        // newest version. With a "1.4.2(" prefix, the new entry reads "1.5.0"; a
                        // line with no "(" is read to its end.
                        if (txt.StartsWith("- ") && txt.Contains('.'))
                        {
                            var index = txt.IndexOf("(");
                            // Starting at 2 skips the "- " bullet prefix.
                            var verStr = index < 0 ? txt[2..] : txt.Substring(2, index - 2);
                            var vers = verStr.Split('.');
                            // A version such as "- 2.10(" splits into two parts. The method then
                            // returns before writing, so the file stays unchanged and is not added
                            // to updatedReadmeFiles.
                            if (vers.Length < 3) return;
                            var newVerStr = $"{vers[0]}.{vers[1].ToInt16Anyway(-1) + 1}.0";
                            var updateInfo = $"- {newVerStr}({System.DateTime.Now:yyyy.M.d}):\r\n  - *Update Dependences.";
                            // The entry is inserted before the old version line, which the add
                            // below appends afterwards, so the newest version comes first. The
                            // CRLF makes the entry one item with a sub-bullet.
                            lastLines.Add(updateInfo);
                            brirelio.Next.ConsoleHelper.WriteLineInColor($"[Readme Update] [{readmeFile.DirectoryName}\\{readmeFile.Name}]: {verStr} => {newVerStr}", System.ConsoleColor.Blue);
                            System.Console.WriteLine();
                            isNumberUpdated = true;
                        }
                    }
                }
                lastLines.Add(txt);
            }
            // The whole file is rewritten only after every line has been read, and it is recorded
            // only after the write.
            lastLines.WriteToFile(readmeFile);
            updatedReadmeFiles.Add(readmeFile);
        }
    }
}
