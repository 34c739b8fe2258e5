/*
 * Exercises the ReadmeUpdate program end to end by building project trees under a fresh temporary
 * folder, running its entry point by reflection with scripted console input and a chosen current
 * directory, and then checking the console text and the README.md files. Project writes each
 * src/<name>/<name>.csproj with its ProjectReference lines plus an optional README.md, Run feeds
 * the answer to the prompt, and Readme reads the results back. The tests cover transitive
 * dependents, version bumps, missing targets, refusal and README edge cases.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

// All tests sit in this one class, so xunit runs them one at a time: each changes the current
// directory and the console.
public class ProgramTests : IDisposable
{
    /// <summary>
    /// xunit builds a new instance for each test, so each test gets its own empty root, which
    /// Dispose deletes with everything in it.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Month and day carry no leading zeros, matching the date stamp expected on each new README
    /// entry.
    /// </summary>
    private static readonly string Today = DateTime.Now.ToString("yyyy.M.d");

    public void Dispose() => Directory.Delete(root, true);

    // Makes src/<name>/<name>.csproj referencing the given projects, with a README.md whose
    // newest version is the given one (no README.md when version is null).
    private void Project(string name, string version, params string[] references)
    {
        var dir = Directory.CreateDirectory(Path.Combine(root, "src", name)).FullName;
        // References use '\' and a path relative to the project folder, the form the program
        // resolves.
        var lines = Array.ConvertAll(references, r => $"    <ProjectReference Include=\"..\\{r}\\{r}.csproj\" />");
        File.WriteAllLines(Path.Combine(dir, name + ".csproj"), ["<Project>", .. lines, "</Project>"]);
        // The decoy "0.1.0" line sits above "What's new" and lacks the "(...):" form, so only the
        // real entry should count as the newest version.
        if (version != null)
            File.WriteAllText(Path.Combine(dir, "README.md"), $"# {name}\n- 0.1.0 is not a version line\n## What's new\n- {version}(2020.1.1):\n  - Fix.\n");
    }

    private string Readme(string name) => File.ReadAllText(Path.Combine(root, "src", name, "README.md"));

    private string Run(string directory, string answer, params string[] args)
    {
        var output = new StringWriter();
        // A null answer gives empty input, so the prompt reads end of stream, while "" gives a
        // blank line.
        Console.SetIn(new StringReader(answer == null ? "" : answer + "\n"));
        Console.SetOut(output);
        Environment.CurrentDirectory = directory;
        // args is wrapped as the single argument, so the entry point must take one string array.
        Assembly.Load("ReadmeUpdate").EntryPoint.Invoke(null, [args]);
        return output.ToString();
    }

    [Fact]
    public void UpdatesEachDependentInTheChain()
    {
        Project("Foo", "1.4.2");
        Project("Bar", "1.4.2", "Foo");
        Project("Baz", "2.9.11", "Bar");
        Project("Qux", "1.4.2");
        var untouched = Readme("Foo");

        var output = Run(root, "", "src/Foo");

        Assert.Contains("(Y/n)?", output);
        Assert.Contains("[Bar.csproj] depends on [Foo.csproj]", output);
        Assert.Contains("[Baz.csproj] depends on [Bar.csproj]", output);
        // Bumps raise the minor part and reset the patch: 1.4.2 becomes 1.5.0, and 2.9.11 becomes
        // 2.10.0.
        Assert.Contains("1.4.2 => 1.5.0", output);
        Assert.Contains("2.9.11 => 2.10.0", output);
        // The new entry goes above the old one, with "\r\n" after its header and "\n" elsewhere,
        // as shown.
        Assert.Equal(
            $"# Bar\n- 0.1.0 is not a version line\n## What's new\n- 1.5.0({Today}):\r\n  - *Update Dependences.\n- 1.4.2(2020.1.1):\n  - Fix.\n",
            Readme("Bar"));
        Assert.Contains($"- 2.10.0({Today}):\r\n  - *Update Dependences.\n- 2.9.11(", Readme("Baz"));
        // The target itself and the unrelated Qux keep their README text.
        Assert.Equal(untouched, Readme("Foo"));
        Assert.Equal(untouched.Replace("Foo", "Qux"), Readme("Qux"));
    }

    [Fact]
    public void ReportsWhenNothingDependsOnTheTarget()
    {
        Project("Foo", "1.4.2");
        Project("Qux", "1.4.2");

        var output = Run(root, "y", "src/Foo.csproj");

        Assert.Contains("No projects depends on [Foo.csproj]", output);
    }

    [Fact]
    public void ListsEveryCandidateWhenTheTargetIsMissing()
    {
        var output = Run(root, "", "Foo");

        Assert.Contains($"[{Path.Combine(root, "Foo.csproj")}] not found!", output);
        Assert.Contains($"[{Path.Combine(root, "Foo", "Foo.csproj")}] not found!", output);
        Assert.Contains($"[{Path.Combine(root, "src", "Foo", "Foo.csproj")}] not found!", output);
    }

    [Fact]
    public void TakesTheNameFromTheCurrentFolderAndChangesNothingWhenRefused()
    {
        Project("Foo", "1.4.2");
        Project("Bar", "1.4.2", "Foo");
        var before = Readme("Bar");

        // With no argument, the folder name "Foo" names the target, and "n" refuses.
        var output = Run(Path.Combine(root, "src", "Foo"), "n");

        Assert.Contains("of [Foo.csproj] (Y/n)?", output);
        Assert.DoesNotContain("depends on", output);
        Assert.Equal(before, Readme("Bar"));

        Run(Path.Combine(root, "src", "Foo"), null);

        Assert.Equal(before, Readme("Bar"));
    }

    [Fact]
    public void FindsTheTargetInASubfolderOfTheCurrentFolder()
    {
        Project("Foo", "1.4.2");
        Project("Bar", "1.4.2", "Foo");

        var output = Run(Path.Combine(root, "src"), "Y", "Foo");

        // The target is reported by its path relative to the current folder.
        Assert.Contains("of [Foo\\Foo.csproj] (Y/n)?", output);
        Assert.Contains($"- 1.5.0({Today}):", Readme("Bar"));
    }

    [Fact]
    public void AppliesTheReadmeRules()
    {
        Project("Foo", "1.4.2");
        Project("Text", "1.x.3", "Foo");
        // Both is reached through Foo and through Text, yet gets one entry and an "Already
        // updated!" notice.
        Project("Both", "3.0.0", "Foo", "Text");
        // A two-part version leaves that README unchanged.
        Project("Short", "2.1", "Foo");
        Project("NoReadme", null, "Foo");
        // NoReadme still counts as a dependent, but Behind, which depends only on it, is never
        // reached.
        Project("Behind", "1.0.0", "NoReadme");
        Project("Plain", "1.4.2", "Foo");
        // Dropping the date from the entry still lets Plain be bumped, and the old line stays as
        // "- 1.4.2".
        File.WriteAllText(Path.Combine(root, "src", "Plain", "README.md"), Readme("Plain").Replace("(2020.1.1):", ""));
        var shortBefore = Readme("Short");
        var behindBefore = Readme("Behind");

        var output = Run(root, "", "src/Foo");

        Assert.Contains($"- 1.0.0({Today}):", Readme("Text"));
        Assert.Contains(Path.Combine(root, "src", "Both", "README.md") + " Already updated!", output);
        Assert.Single(Readme("Both").Split("*Update Dependences.")[1..]);
        Assert.Equal(shortBefore, Readme("Short"));
        Assert.Contains("[NoReadme.csproj] depends on [Foo.csproj]", output);
        Assert.DoesNotContain("[Behind.csproj]", output);
        Assert.Equal(behindBefore, Readme("Behind"));
        Assert.Contains($"- 1.5.0({Today}):\r\n  - *Update Dependences.\n- 1.4.2\n", Readme("Plain"));
    }
}
