/*
 * Creates a board driver instance from a class name, using either a type already compiled into the
 * running assembly or one compiled at run time from the given source files. The running assembly
 * is searched first, so the sources are only compiled when the name isn't found there. The
 * resulting type must derive from BoardBase and have a public parameterless constructor; its
 * VersionAttribute, if present, is copied onto the instance, otherwise "0.0.0". Failures are
 * reported by exceptions, and compiler errors are also written to the logger.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;

namespace BrimeLor {
    class BoardPlugin {
        public static BoardBase Create(string[] filenames, string classname, ILogger log) {
            // log が設定されていない場合は、ログ出力を抑止
            if (log == null) {
                log = DummyLogger.Instance;
            }

            // 型定義済みで利用
            Type t = Assembly.GetExecutingAssembly().GetType(classname);

            // ソース指定なら動的コンパイル
            string typeloc;
            if (t == null) {
                //
                //  動的コンパイル
                //
                using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider()) {
                    //　コンパイルの設定
                    CompilerParameters cp = new CompilerParameters();
                    cp.ReferencedAssemblies.Add("System.dll");
                    cp.ReferencedAssemblies.Add("System.Xml.dll");
                    // Referencing the running assembly lets plugin sources use BoardBase,
                    // VersionAttribute and the other types defined here.
                    cp.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);

                    // メモリ上に生成
                    cp.GenerateInMemory = true;
                    // ライブラリとして生成
                    cp.GenerateExecutable = false;
                    // デバッグ情報を含めない
                    cp.IncludeDebugInformation = false;

                    // ソースファイルのコンパイル
                    CompilerResults cr = provider.CompileAssemblyFromFile(cp, filenames);

                    // コンパイルエラー報告
                    if (cr.Errors.HasErrors) {
                        // エラー報告
                        log.WriteLine( string.Empty );
                        log.WriteLine("Compile error");
                        for(int n = 0; n < cr.Errors.Count; n++) {
                            log.WriteLine( cr.Errors[n].FileName );
                            log.WriteLine( "At line " + cr.Errors[n].Line.ToString() );
                            log.WriteLine( cr.Errors[n].ErrorText );
                            log.WriteLine( string.Empty );
                        }
                        // Every error is logged first; the exception carries only the first
                        // error's text.
                        throw new Exception("Plugin compile error " + cr.Errors[0].ErrorText );
                    }

                    // クラスの取得
                    t = cr.CompiledAssembly.GetType(classname);

                    // ライブラリ
                    typeloc = String.Join(", ", filenames);
                }
            } else {
                // 型はあらかじめ定義済み
                typeloc = "[" + Assembly.GetExecutingAssembly().FullName + "]";
            }

            // Null here means the name was found neither in the running assembly nor in the
            // compiled sources.
            if (t == null) {
                throw new Exception("Type '" + classname + "' not found" );
            }

            // Inherited attributes count, so a subclass without its own VersionAttribute takes its
            // base class's; only the first match is used.
            VersionAttribute versionAttr = t.GetCustomAttributes(typeof(VersionAttribute), true).Cast<VersionAttribute>().FirstOrDefault();

            // インスタンス化
            BoardBase cl = Activator.CreateInstance(t) as BoardBase;

            // The constructor has already run at this point, even when the cast to BoardBase
            // fails.
            if( cl != null ) {
                log.WriteLine("Using class '" + classname + "' from " + typeloc );
            } else {
                throw new Exception("'" + classname +"' is not derived from 'BoardBase'" );
            }

            if( versionAttr != null ) {
                cl.Version = versionAttr.Version;
            }
            else {
                cl.Version = "0.0.0";
            }

            return cl;
        }
    }
}
