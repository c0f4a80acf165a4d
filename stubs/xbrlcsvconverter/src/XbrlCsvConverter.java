// Stands in for xbrlcsvconverter.jar, the outside xBRL-CSV checker that XbrlCsvValidator
// (XbrlConverter.XbrlCsv) starts as `java -jar -Dserver.port=N xbrlcsvconverter.jar -p package
// -s schema -x taxonomy [options]` and drives over HTTP on 127.0.0.1:N: /xbrl-csv/start,
// /xbrl-csv/progress (a ProgressStatus), /xbrl-csv/log (the LogRecords not served yet) and
// /xbrl-csv/stop. It checks the package for real: the zip, its xBRL-CSV metadata JSON
// (documentInfo, tableTemplates, tables) and the CSV tables it names. Errors go out as records
// with TechMessage false and count in ErrorsCount; the closing summary is a technical message.
// The schema (-s) and taxonomy (-x) files are only checked to be there (the schema to be JSON);
// the other switches are accepted and not used.
import com.sun.net.httpserver.HttpExchange;
import com.sun.net.httpserver.HttpServer;
import java.io.File;
import java.io.IOException;
import java.io.OutputStream;
import java.net.InetAddress;
import java.net.InetSocketAddress;
import java.nio.charset.StandardCharsets;
import java.nio.file.Files;
import java.nio.file.Paths;
import java.util.ArrayList;
import java.util.HashMap;
import java.util.LinkedHashMap;
import java.util.LinkedHashSet;
import java.util.List;
import java.util.Map;
import java.util.Set;
import java.util.zip.ZipEntry;
import java.util.zip.ZipFile;

public class XbrlCsvConverter {
    private static final Object lock = new Object();
    private static final List<String> pending = new ArrayList<>();
    private static String packageId = "", tableId = "", status = "INIT";
    private static int tablesRemain, tablesChecked, tableRowsRemain, tableRowsChecked, rowsRemain, rowsChecked, errors;
    private static volatile boolean stopRequested;

    public static void main(String[] args) throws IOException {
        Map<String, String> opts = new HashMap<>();
        for (int i = 0; i + 1 < args.length; i += 2) opts.put(args[i], args[i + 1]);
        int port = Integer.parseInt(System.getProperty("server.port", "8080"));
        HttpServer server = HttpServer.create(new InetSocketAddress(InetAddress.getLoopbackAddress(), port), 0);
        server.createContext("/xbrl-csv/start", ex -> { start(opts); reply(ex, progressJson()); });
        server.createContext("/xbrl-csv/progress", ex -> reply(ex, progressJson()));
        server.createContext("/xbrl-csv/log", ex -> reply(ex, drainLog()));
        server.createContext("/xbrl-csv/stop", ex -> { stop(); reply(ex, progressJson()); });
        server.start();
        // The checker ends with the program that started it.
        ProcessHandle.current().parent().ifPresent(p -> p.onExit().thenRun(() -> System.exit(0)));
    }

    private static void start(Map<String, String> opts) {
        synchronized (lock) {
            if (!status.equals("INIT")) return;
            status = "RUNNING";
        }
        new Thread(() -> {
            try {
                check(opts.get("-p"), opts.get("-s"), opts.get("-x"));
            } catch (Exception e) {
                error(null, null, null, "error", "Ошибка проверки: " + e);
            }
            synchronized (lock) {
                record(null, null, null, null, (stopRequested ? "Проверка прервана" : "Проверка завершена") + ". Ошибок: " + errors, true);
                status = stopRequested ? "INTERRUPTED" : "COMPLETED";
            }
        }).start();
    }

    private static void stop() {
        synchronized (lock) {
            stopRequested = true;
            if (!status.equals("INIT")) return;
            record(null, null, null, null, "Проверка прервана. Ошибок: " + errors, true);
            status = "INTERRUPTED";
        }
    }

    private static final class Table {
        String id; List<String> columns; List<List<String>> rows;
    }

    private static void check(String pkg, String schema, String taxonomy) throws IOException {
        synchronized (lock) { packageId = pkg == null ? "" : new File(pkg).getName(); }
        if (schema == null || !new File(schema).isFile()) error(null, null, null, "schema", "Нет файла схемы JSON: " + schema);
        else parseJson(new String(Files.readAllBytes(Paths.get(schema)), StandardCharsets.UTF_8), new File(schema).getName());
        if (taxonomy == null || !new File(taxonomy).exists()) error(null, null, null, "taxonomy", "Нет файла таксономии: " + taxonomy);
        ZipFile zip;
        try {
            zip = new ZipFile(pkg);
        } catch (IOException | RuntimeException e) {
            error(null, null, null, "package", "Не удалось открыть пакет " + pkg + ": " + e.getMessage());
            return;
        }
        try (zip) {
            // The report's metadata: a JSON file outside META-INF with documentInfo.
            List<String> metaNames = new ArrayList<>();
            List<Map<String, Object>> metas = new ArrayList<>();
            for (ZipEntry e : java.util.Collections.list(zip.entries())) {
                if (e.isDirectory() || !e.getName().endsWith(".json") || e.getName().contains("META-INF/")) continue;
                Object json = parseJson(read(zip, e), e.getName());
                if (json instanceof Map && ((Map<?, ?>) json).containsKey("documentInfo")) {
                    metaNames.add(e.getName());
                    metas.add(map(json));
                }
            }
            if (metas.isEmpty()) error(null, null, null, "metadata", "В пакете нет файла метаданных xBRL-CSV (documentInfo)");
            List<Table> tables = new ArrayList<>();
            for (int m = 0; m < metas.size(); m++) tables.addAll(readTables(zip, metaNames.get(m), metas.get(m)));
            synchronized (lock) {
                tablesRemain = tables.size();
                for (Table t : tables) rowsRemain += Math.max(t.rows.size() - 1, 0);
            }
            for (Table t : tables) checkTable(t);
        }
    }

    private static List<Table> readTables(ZipFile zip, String metaName, Map<String, Object> meta) throws IOException {
        List<Table> result = new ArrayList<>();
        Object type = map(meta.get("documentInfo")).get("documentType");
        if (!(type instanceof String) || !((String) type).endsWith("/xbrl-csv"))
            error(metaName, null, "documentType", "metadata", "documentInfo.documentType не xBRL-CSV: " + type);
        Map<String, Object> templates = map(meta.get("tableTemplates"));
        for (Map.Entry<String, Object> t : map(meta.get("tables")).entrySet()) {
            Map<String, Object> def = map(t.getValue());
            Object template = def.getOrDefault("template", t.getKey());
            if (!templates.containsKey(template)) {
                error(t.getKey(), null, null, "template", "Нет шаблона таблицы " + template + " в " + metaName);
                continue;
            }
            if (!(def.get("url") instanceof String)) {
                error(t.getKey(), null, null, "url", "У таблицы нет url в " + metaName);
                continue;
            }
            String path = Paths.get(metaName).resolveSibling((String) def.get("url")).normalize().toString();
            ZipEntry entry = zip.getEntry(path);
            if (entry == null) {
                if (!Boolean.TRUE.equals(def.get("optional"))) error(t.getKey(), null, null, "file", "Нет файла таблицы " + path);
                continue;
            }
            Table table = new Table();
            table.id = t.getKey();
            table.columns = new ArrayList<>(map(map(templates.get(template)).get("columns")).keySet());
            table.rows = csv(read(zip, entry));
            result.add(table);
        }
        return result;
    }

    private static void checkTable(Table t) {
        synchronized (lock) {
            tableId = t.id;
            tableRowsChecked = 0;
            tableRowsRemain = Math.max(t.rows.size() - 1, 0);
        }
        if (t.rows.isEmpty()) error(t.id, null, null, "header", "Пустой файл таблицы: нет строки заголовка");
        else {
            List<String> header = t.rows.get(0);
            Set<String> seen = new LinkedHashSet<>();
            for (String h : header) {
                if (!t.columns.contains(h)) error(t.id, "1", h, "header", "Колонка " + h + " не описана в шаблоне таблицы");
                else if (!seen.add(h)) error(t.id, "1", h, "header", "Колонка " + h + " повторяется в заголовке");
            }
            for (String c : t.columns)
                if (!header.contains(c)) error(t.id, "1", c, "header", "Колонки шаблона " + c + " нет в заголовке");
            // Row numbers count the header as row 1.
            for (int r = 1; r < t.rows.size() && !stopRequested; r++) {
                int cells = t.rows.get(r).size();
                if (cells != header.size())
                    error(t.id, String.valueOf(r + 1), null, "row", "В строке " + cells + " ячеек, в заголовке " + header.size());
                synchronized (lock) { tableRowsChecked++; tableRowsRemain--; rowsChecked++; rowsRemain--; }
            }
        }
        synchronized (lock) { tablesChecked++; tablesRemain--; }
    }

    private static Object parseJson(String text, String name) {
        try {
            return new Json(text).parse();
        } catch (RuntimeException e) {
            error(name, null, null, "json", "Файл JSON не читается: " + e.getMessage());
            return null;
        }
    }

    private static String read(ZipFile zip, ZipEntry e) throws IOException {
        String s = new String(zip.getInputStream(e).readAllBytes(), StandardCharsets.UTF_8);
        return s.startsWith("\uFEFF") ? s.substring(1) : s;
    }

    @SuppressWarnings("unchecked")
    private static Map<String, Object> map(Object o) {
        return o instanceof Map ? (Map<String, Object>) o : new LinkedHashMap<>();
    }

    /** RFC 4180 rows: quoted cells may hold commas, quotes ("") and line breaks. */
    private static List<List<String>> csv(String s) {
        List<List<String>> rows = new ArrayList<>();
        List<String> row = new ArrayList<>();
        StringBuilder cell = new StringBuilder();
        boolean quoted = false;
        for (int i = 0; i < s.length(); i++) {
            char c = s.charAt(i);
            if (quoted) {
                if (c != '"') cell.append(c);
                else if (i + 1 < s.length() && s.charAt(i + 1) == '"') { cell.append('"'); i++; }
                else quoted = false;
            } else if (c == '"') quoted = true;
            else if (c == ',') { row.add(cell.toString()); cell.setLength(0); }
            else if (c == '\r' || c == '\n') {
                if (c == '\r' && i + 1 < s.length() && s.charAt(i + 1) == '\n') i++;
                row.add(cell.toString()); cell.setLength(0);
                rows.add(row); row = new ArrayList<>();
            } else cell.append(c);
        }
        if (cell.length() > 0 || !row.isEmpty()) { row.add(cell.toString()); rows.add(row); }
        return rows;
    }

    private static void error(String table, String row, String column, String code, String message) {
        synchronized (lock) {
            errors++;
            record(table, row, column, code, message, false);
        }
    }

    private static void record(String table, String row, String column, String code, String message, boolean tech) {
        synchronized (lock) {
            pending.add("{\"TableId\":" + str(table) + ",\"RowNumber\":" + str(row) + ",\"ValueHeader\":" + str(column)
                + ",\"AssertionName\":" + str(code) + ",\"Message\":" + str(message) + ",\"TechMessage\":" + tech + "}");
        }
    }

    private static String drainLog() {
        synchronized (lock) {
            String json = "[" + String.join(",", pending) + "]";
            pending.clear();
            return json;
        }
    }

    private static String progressJson() {
        synchronized (lock) {
            return "{\"CurrentPackageId\":" + str(packageId) + ",\"CurrenttableId\":" + str(tableId)
                + ",\"TablesRemain\":" + tablesRemain + ",\"TotalTablesChecked\":" + tablesChecked
                + ",\"TableRowsRaname\":" + tableRowsRemain + ",\"TableRowsChecked\":" + tableRowsChecked
                + ",\"TotalRowsRemain\":" + rowsRemain + ",\"TotalRowsChecked\":" + rowsChecked
                + ",\"ErrorsCount\":" + errors + ",\"Status\":\"" + status + "\"}";
        }
    }

    private static String str(String s) {
        if (s == null) return "null";
        StringBuilder b = new StringBuilder("\"");
        for (char c : s.toCharArray()) {
            if (c == '"' || c == '\\') b.append('\\').append(c);
            else if (c < 0x20) b.append(String.format("\\u%04x", (int) c));
            else b.append(c);
        }
        return b.append('"').toString();
    }

    private static void reply(HttpExchange ex, String body) throws IOException {
        byte[] bytes = body.getBytes(StandardCharsets.UTF_8);
        ex.getResponseHeaders().set("Content-Type", "application/json; charset=utf-8");
        ex.sendResponseHeaders(200, bytes.length);
        try (OutputStream out = ex.getResponseBody()) {
            out.write(bytes);
        }
    }
}
